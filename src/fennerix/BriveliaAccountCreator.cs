/*
 * Supplies the name and image shown for the Brivelia account type and creates its edit control,
 * passing null where an existing account would go.
 */
using System.Windows.Forms;

namespace fennerix
{
    class BriveliaAccountCreator : AccountCreator
    {
        public string Name { get { return StringManager.Instance.Get(StringID.briveliaAccountName); } }
        public string Description { get { return ""; } }
        public ImageSet Image { get { return ImageManager.Instance.Get( ImageID.Brivelia ); } }

        public AccountEditControl CreateEditControl(AccountEditControlAccessor accessor)
        {
            return new BriveliaAccountEditControl( accessor, null );
        }
    };

};
