/*
 * Connection settings handed to each request: the compatibility flag, access key pair, HTTPS flag,
 * endpoint host, optional port, default region and signing version, which is V4 unless given.
 */
namespace LibS3 {
  public struct S3Info {
    public readonly bool IsCompatible;
    public readonly string AccessKeyID;
    public readonly string SecretAccessKey;
    public readonly bool UseSecure;
    public readonly string EndPoint;
    public readonly int? Port;
    public readonly string RegionName;
    public readonly SignVersion SignVersion;
    public S3Info(bool isCompatible, string accessKeyID, string secretAccessKey,
                  bool useSecure, string endPoint, int? port, string regionName, SignVersion signVersion = LibS3.SignVersion.V4) {
      IsCompatible = isCompatible;
      AccessKeyID = accessKeyID;
      SecretAccessKey = secretAccessKey;
      UseSecure = useSecure;
      EndPoint = endPoint;
      Port = port;
      RegionName = regionName;
      SignVersion = signVersion;
    }
  }
}
