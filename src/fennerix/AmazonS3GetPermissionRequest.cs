/*
 * Reads the access control list of the object at a remote path and reduces it to Public or
 * Private. The result starts as Private and becomes Public when any grant gives Read to the
 * AllUsers group. Other grants, including other permissions for AllUsers, do not change it, and an
 * empty grant list gives Private. Both callbacks then run on the main dispatch queue. The
 * constructor's callback runs first with the permission, or null when the read failed, and the
 * caller's follows with null or the converted StorageError.
 */
using System;

namespace fennerix
{
    class AmazonS3GetPermissionRequest : StorageLogHelper, StorageRequest
    {
        readonly StorageItem m_storageItem;
        readonly LibS3.S3Bucket m_s3Bucket;
        readonly string m_remotePath;
        readonly Action<AmazonS3GetPermissionRequest, StoragePermission?> m_completion;

        LibS3.S3Request m_s3Request;

        readonly string LOG = Constants.AMAZONS3_LOG_TITLE;

        public AmazonS3GetPermissionRequest(StorageItem storageItem, LibS3.S3Bucket s3Bucket, string remotePath, Action<AmazonS3GetPermissionRequest, StoragePermission?> completion)
        {
            m_storageItem = storageItem;
            m_s3Bucket = s3Bucket;
            m_remotePath = remotePath;
            m_completion = completion ?? ((AmazonS3GetPermissionRequest request, StoragePermission? permission) => { });
        }

        public string DisplayName
        {
            get
            {
                // A fixed, non-localized label, unlike the other requests' names, which come from
                // StringManager.
                return "[internal]get permission";
            }
        }

        public double Progress
        {
            get
            {
                return m_s3Request?.Progress()?.Percent ?? 0;
            }
        }

        public void Execute(Action<StorageError> completion)
        {
            var log = rlog(LOG, "get permission", m_storageItem);

            m_s3Request = m_s3Bucket.GetACL(m_remotePath, (LibS3.S3ACL s3ACL, LibS3.S3Error s3Error) => {
                clog(LOG, log, s3Error, m_storageItem);
                if (s3Error == null)
                {
                    var permission = StoragePermission.Private;
                    // Example: grants to the owner and an AllUsers Read grant give Public; the
                    // same owner grants with an AllUsers grant of any other permission give
                    // Private.
                    foreach (var grant in s3ACL.Grants)
                    {
                        var grantee = grant.Grantee;
                        if (grantee.Type == LibS3.ACL.GranteeType.Group &&
                            grantee.AsGroup().Group == LibS3.ACL.GranteeGroupType.AllUsers &&
                            grant.Permission == LibS3.ACL.Permission.Read)
                        {
                            permission = StoragePermission.Public;
                        }
                    }
                    DispatchQueue.Main.Async(() => {
                        m_completion(this, permission);
                        completion(null);
                    });
                }
                else
                {
                    DispatchQueue.Main.Async(() => {
                        m_completion(this, null);
                        completion(AmazonS3StorageItem.ToStorageError(s3Error));
                    });
                }
            });
        }

        public void Cancel()
        {
            m_s3Request?.Cancel();
        }

        public void Cleanup()
        {
            m_s3Request?.Cleanup();
        }
    }
}
