/*
 * A request that adds nothing to the base S3Request behaviour.
 */
namespace LibS3 {
  class S3EmptyRequest : S3Request {
    public S3EmptyRequest(S3Info s3Info) : base(s3Info) {}
  }
}
