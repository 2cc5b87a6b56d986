/*
 * Sets an object to Public or Private by rewriting its access control list in two steps. Execute
 * first reads the current list with GetACL. From its grants it drops every AllUsers Read grant and
 * keeps the rest, adds a single AllUsers Read grant when Public is wanted, and writes the result
 * back with SetACL under the same owner. The SetACL request replaces m_s3Request, so Progress,
 * Cancel and Cleanup follow whichever step is running. Only the caller's completion is notified,
 * always on the main dispatch queue, and a failure in either step goes through Error.
 */
using System;
using System.Collections.Generic;

namespace fennerix
{
    class AmazonS3SetPermissionRequest : StorageLogHelper, StorageRequest
    {
        readonly StorageItem m_storageItem;
        readonly LibS3.S3Bucket m_s3Bucket;
        readonly string m_remotePath;
        readonly StoragePermission m_permission;

        LibS3.S3Request m_s3Request;

        readonly string LOG = Constants.AMAZONS3_LOG_TITLE;

        public AmazonS3SetPermissionRequest(StorageItem storageItem, LibS3.S3Bucket s3Bucket, string remotePath, StoragePermission permission)
        {
            m_storageItem = storageItem;
            m_s3Bucket = s3Bucket;
            m_remotePath = remotePath;
            m_permission = permission;
        }

        public string DisplayName
        {
            get
            {
                return "[internal]set permission";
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
            var log = rlog(LOG, "prepare set permission", m_storageItem);
            var s3Bucket = m_s3Bucket;
            var remotePath = m_remotePath;

            m_s3Request = s3Bucket.GetACL(remotePath, (LibS3.S3ACL s3ACL, LibS3.S3Error s3Error) => {
                clog(LOG, log, s3Error, m_storageItem);
                if (s3Error == null)
                {
                    var grants = new List<LibS3.ACL.Grant>();
                    foreach (var grant in s3ACL.Grants)
                    {
                        var grantee = grant.Grantee;
                        if (grantee.Type == LibS3.ACL.GranteeType.Group &&
                            grantee.AsGroup().Group == LibS3.ACL.GranteeGroupType.AllUsers &&
                            grant.Permission == LibS3.ACL.Permission.Read)
                        {
                            // The matching grant is dropped for either target; this line only logs
                            // when it is removed for Private.
                            if (m_permission == StoragePermission.Private) { logger.D(LOG + "public -> private"); }
                        }
                        else
                        {
                            grants.Add(grant);
                        }
                    }
                    // Exactly one AllUsers Read grant is added back when public access is wanted,
                    // whether or not one existed before.
                    if (m_permission == StoragePermission.Public)
                    {
                        // Example: grants [G, AllUsers Read] become [G] for Private and stay [G,
                        // AllUsers Read] for Public, while [G] alone becomes [G, AllUsers Read]
                        // for Public.
                        grants.Add(new LibS3.ACL.Grant(new LibS3.ACL.GranteeGroup(LibS3.ACL.GranteeGroupType.AllUsers), LibS3.ACL.Permission.Read));
                    }

                    var modifiedS3ACL = new LibS3.S3ACL(s3ACL.Owner, grants.ToArray());
                    var setLog = rlog(LOG, "set permission " + m_permission.StringValue(), m_storageItem);

                    // Reassigning the field means a Cancel from here on targets the write, not the
                    // finished read.
                    m_s3Request = s3Bucket.SetACL(remotePath, modifiedS3ACL, (LibS3.S3Error s3SetError) => {
                        clog(LOG, setLog, s3SetError, m_storageItem);
                        if (s3SetError == null)
                        {
                            DispatchQueue.Main.Async(() => completion(null));
                        }
                        else
                        {
                            Error(completion, s3SetError);
                        }
                    });
                }
                else
                {
                    Error(completion, s3Error);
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

        /// <summary>
        /// Shared by both steps: it converts the library error and reports it to the caller on the
        /// main queue.
        /// </summary>
        private void Error(Action<StorageError> completion, LibS3.S3Error s3Error)
        {
            var error = AmazonS3StorageItem.ToStorageError(s3Error);
            DispatchQueue.Main.Async(() => { completion(error); });
        }
    }
}
