/*
 * Offers the Amazon S3 account type for creating a new account, supplying its localized name, its
 * image and an edit control built without an existing account.
 */
namespace fennerix
{
    internal class AmazonS3AccountCreator : AccountCreator {
        public string Name {
            get{
                return StringManager.Instance.Get(StringID.amazonS3AccountName);
            }
        }
        public string Description{
            get{
                return "";
            }
        }
        public ImageSet Image {
            get{
                return ImageManager.Instance.Get(ImageID.AmazonS3);
            }
        }
        public AccountEditControl CreateEditControl(AccountEditControlAccessor accessor){
            // Passes null where AmazonS3Account passes itself, since no account exists yet.
            return new AmazonS3AccountEditControl(accessor, null);
        }
    }
}
