/*
 * Holds one process-wide table that maps each ImageID to an ImageSet built from three embedded
 * resource bitmaps, the _x1, _x2 and _x3 variants of one picture. A static field initializer
 * builds the single instance, so the table is filled before Instance is first read. Callers then
 * look images up with Get. No code here adds or removes entries after construction.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.Http;
using System.Security.Cryptography;
using Lib;
using LibS3;

namespace fennerix
{
    class ImageManager
    {
        /// <summary>
        /// Returns the shared instance made by the static initializer; the constructor is private,
        /// so code outside the class cannot create another.
        /// </summary>
        public static ImageManager Instance {
            get { return m_instance; }
        }

        /// <summary>
        /// Plain dictionary lookup: an id with no entry in the table throws KeyNotFoundException
        /// rather than returning null, so every ImageID passed here needs a matching entry in the
        /// constructor.
        /// </summary>
        public ImageSet Get(ImageID id)
        {
            return m_imageMap[id];
        }

        /// <summary>
        /// Keyed by ImageID; each value bundles the three resource variants of one picture.
        /// </summary>
        private Dictionary<ImageID, ImageSet> m_imageMap;

        /// <summary>
        /// Private so that only the static field below creates the instance. Each entry pairs an
        /// ImageID with the _x1, _x2 and _x3 resources of the matching name, so adding an ImageID
        /// means adding a line here, or Get will throw for it.
        /// </summary>
        private ImageManager()
        {
            m_imageMap = new Dictionary<ImageID, ImageSet>
            {
                { ImageID.FennerixLogo, new ImageSet(Properties.Resources.FennerixLogo_x1, Properties.Resources.FennerixLogo_x2, Properties.Resources.FennerixLogo_x3) },
                { ImageID.Brivelia, new ImageSet(Properties.Resources.Brivelia_x1, Properties.Resources.Brivelia_x2, Properties.Resources.Brivelia_x3) },
                { ImageID.BriveliaAccount, new ImageSet(Properties.Resources.BriveliaAccount_x1, Properties.Resources.BriveliaAccount_x2, Properties.Resources.BriveliaAccount_x3) },
                { ImageID.Zalralin, new ImageSet(Properties.Resources.Zalralin_x1, Properties.Resources.Zalralin_x2, Properties.Resources.Zalralin_x3) },
                { ImageID.ZalralinAccount, new ImageSet(Properties.Resources.ZalralinAccount_x1, Properties.Resources.ZalralinAccount_x2, Properties.Resources.ZalralinAccount_x3) },
                { ImageID.AmazonS3, new ImageSet(Properties.Resources.AmazonS3_x1, Properties.Resources.AmazonS3_x2, Properties.Resources.AmazonS3_x3) },
                { ImageID.AmazonS3Account, new ImageSet(Properties.Resources.AmazonS3Account_x1, Properties.Resources.AmazonS3Account_x2, Properties.Resources.AmazonS3Account_x3) },
                { ImageID.AmazonS3Compatible, new ImageSet(Properties.Resources.AmazonS3Compatible_x1, Properties.Resources.AmazonS3Compatible_x2, Properties.Resources.AmazonS3Compatible_x3) },
                { ImageID.AmazonS3CompatibleAccount, new ImageSet(Properties.Resources.AmazonS3CompatibleAccount_x1, Properties.Resources.AmazonS3CompatibleAccount_x2, Properties.Resources.AmazonS3CompatibleAccount_x3) },
                { ImageID.GoogleDrive, new ImageSet(Properties.Resources.GoogleDrive_x1, Properties.Resources.GoogleDrive_x2, Properties.Resources.GoogleDrive_x3) },
                { ImageID.GoogleDriveAccount, new ImageSet(Properties.Resources.GoogleDriveAccount_x1, Properties.Resources.GoogleDriveAccount_x2, Properties.Resources.GoogleDriveAccount_x3) },
                { ImageID.Dropbox, new ImageSet(Properties.Resources.Dropbox_x1, Properties.Resources.Dropbox_x2, Properties.Resources.Dropbox_x3) },
                { ImageID.DropboxAccount, new ImageSet(Properties.Resources.DropboxAccount_x1, Properties.Resources.DropboxAccount_x2, Properties.Resources.DropboxAccount_x3) },
                { ImageID.BackButton, new ImageSet(Properties.Resources.BackButtonImage_x1, Properties.Resources.BackButtonImage_x2, Properties.Resources.BackButtonImage_x3) },
                { ImageID.ForwardButton, new ImageSet(Properties.Resources.ForwardButtonImage_x1, Properties.Resources.ForwardButtonImage_x2, Properties.Resources.ForwardButtonImage_x3) },
                { ImageID.RefreshButton, new ImageSet(Properties.Resources.RefreshButtonImage_x1, Properties.Resources.RefreshButtonImage_x2, Properties.Resources.RefreshButtonImage_x3) },
                { ImageID.CreateFolderButton, new ImageSet(Properties.Resources.CreateFolderButtonImage_x1, Properties.Resources.CreateFolderButtonImage_x2, Properties.Resources.CreateFolderButtonImage_x3) },
                { ImageID.FileInformationButton, new ImageSet(Properties.Resources.FileInformationButtonImage_x1, Properties.Resources.FileInformationButtonImage_x2, Properties.Resources.FileInformationButtonImage_x3) },
                { ImageID.QueueButton, new ImageSet(Properties.Resources.QueueButtonImage_x1, Properties.Resources.QueueButtonImage_x2, Properties.Resources.QueueButtonImage_x3) },
                { ImageID.IconTypeButton, new ImageSet(Properties.Resources.IconTypeButtonImage_x1, Properties.Resources.IconTypeButtonImage_x2, Properties.Resources.IconTypeButtonImage_x3) },
                { ImageID.RemoveButton, new ImageSet(Properties.Resources.RemoveButtonImage_x1, Properties.Resources.RemoveButtonImage_x2, Properties.Resources.RemoveButtonImage_x3) },
            };
        }
        /// <summary>
        /// Initialized before the type's static members are first used; an exception thrown in the
        /// constructor would surface as a TypeInitializationException on the first access to the
        /// class.
        /// </summary>
        private static ImageManager m_instance = new ImageManager();
    }
}
