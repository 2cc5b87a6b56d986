/*
 * Each property below is an expression-bodied getter that calls Blank, so every read builds a
 * fresh Bitmap instead of returning a cached one. Two reads of the same name yield two distinct
 * objects, and the reader holds the only reference to each one it takes. The _x1, _x2 and _x3
 * suffixes scale a base edge linearly: for a 32-pixel base, _x2 is 32 × 2 = 64 and _x3 is 32 × 3 =
 * 96.
 */
using System.Drawing;

namespace fennerix.Properties
{
    /// <summary>
    /// Placeholder image resources: every image ImageManager names is a blank (transparent) bitmap of
    /// its size at scale 1, 2 and 3 (the logo 96, the services 32, the tool strip buttons 16 pixels).
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// One size sets both width and height, so every image here is square. With the default
        /// 32-bit ARGB format, pixels start at zero alpha.
        /// </summary>
        private static Bitmap Blank(int size) => new Bitmap(size, size);

        /// <summary>
        /// The logo has the largest base. It is 96 pixels at scale 1, so scale 3 reaches 288, three
        /// times a scale-1 service image.
        /// </summary>
        internal static Bitmap FennerixLogo_x1 => Blank(96);
        internal static Bitmap FennerixLogo_x2 => Blank(192);
        internal static Bitmap FennerixLogo_x3 => Blank(288);
        /// <summary>
        /// Service images use a 32-pixel base. Their _x3 size of 96 equals the logo's _x1 size, yet
        /// each read still builds a separate bitmap.
        /// </summary>
        internal static Bitmap Brivelia_x1 => Blank(32);
        internal static Bitmap Brivelia_x2 => Blank(64);
        internal static Bitmap Brivelia_x3 => Blank(96);
        /// <summary>
        /// Each account image has exactly the same three sizes as the service image just above it,
        /// so the pair fills the same square at every scale.
        /// </summary>
        internal static Bitmap BriveliaAccount_x1 => Blank(32);
        internal static Bitmap BriveliaAccount_x2 => Blank(64);
        internal static Bitmap BriveliaAccount_x3 => Blank(96);
        internal static Bitmap Zalralin_x1 => Blank(32);
        internal static Bitmap Zalralin_x2 => Blank(64);
        internal static Bitmap Zalralin_x3 => Blank(96);
        internal static Bitmap ZalralinAccount_x1 => Blank(32);
        internal static Bitmap ZalralinAccount_x2 => Blank(64);
        internal static Bitmap ZalralinAccount_x3 => Blank(96);
        internal static Bitmap AmazonS3_x1 => Blank(32);
        internal static Bitmap AmazonS3_x2 => Blank(64);
        internal static Bitmap AmazonS3_x3 => Blank(96);
        internal static Bitmap AmazonS3Account_x1 => Blank(32);
        internal static Bitmap AmazonS3Account_x2 => Blank(64);
        internal static Bitmap AmazonS3Account_x3 => Blank(96);
        internal static Bitmap AmazonS3Compatible_x1 => Blank(32);
        internal static Bitmap AmazonS3Compatible_x2 => Blank(64);
        internal static Bitmap AmazonS3Compatible_x3 => Blank(96);
        internal static Bitmap AmazonS3CompatibleAccount_x1 => Blank(32);
        internal static Bitmap AmazonS3CompatibleAccount_x2 => Blank(64);
        internal static Bitmap AmazonS3CompatibleAccount_x3 => Blank(96);
        internal static Bitmap GoogleDrive_x1 => Blank(32);
        internal static Bitmap GoogleDrive_x2 => Blank(64);
        internal static Bitmap GoogleDrive_x3 => Blank(96);
        internal static Bitmap GoogleDriveAccount_x1 => Blank(32);
        internal static Bitmap GoogleDriveAccount_x2 => Blank(64);
        internal static Bitmap GoogleDriveAccount_x3 => Blank(96);
        internal static Bitmap Dropbox_x1 => Blank(32);
        internal static Bitmap Dropbox_x2 => Blank(64);
        internal static Bitmap Dropbox_x3 => Blank(96);
        internal static Bitmap DropboxAccount_x1 => Blank(32);
        internal static Bitmap DropboxAccount_x2 => Blank(64);
        internal static Bitmap DropboxAccount_x3 => Blank(96);
        /// <summary>
        /// Tool strip images start at 16 pixels, half the service base, giving 16, 32 and 48. Their
        /// _x2 size equals a service _x1 size.
        /// </summary>
        internal static Bitmap BackButtonImage_x1 => Blank(16);
        internal static Bitmap BackButtonImage_x2 => Blank(32);
        internal static Bitmap BackButtonImage_x3 => Blank(48);
        internal static Bitmap ForwardButtonImage_x1 => Blank(16);
        internal static Bitmap ForwardButtonImage_x2 => Blank(32);
        internal static Bitmap ForwardButtonImage_x3 => Blank(48);
        internal static Bitmap RefreshButtonImage_x1 => Blank(16);
        internal static Bitmap RefreshButtonImage_x2 => Blank(32);
        internal static Bitmap RefreshButtonImage_x3 => Blank(48);
        internal static Bitmap CreateFolderButtonImage_x1 => Blank(16);
        internal static Bitmap CreateFolderButtonImage_x2 => Blank(32);
        internal static Bitmap CreateFolderButtonImage_x3 => Blank(48);
        internal static Bitmap FileInformationButtonImage_x1 => Blank(16);
        internal static Bitmap FileInformationButtonImage_x2 => Blank(32);
        internal static Bitmap FileInformationButtonImage_x3 => Blank(48);
        internal static Bitmap QueueButtonImage_x1 => Blank(16);
        internal static Bitmap QueueButtonImage_x2 => Blank(32);
        internal static Bitmap QueueButtonImage_x3 => Blank(48);
        internal static Bitmap IconTypeButtonImage_x1 => Blank(16);
        internal static Bitmap IconTypeButtonImage_x2 => Blank(32);
        internal static Bitmap IconTypeButtonImage_x3 => Blank(48);
        /// <summary>
        /// The remove images close the list with the same 16-pixel base. A new image added here
        /// keeps the pattern only with all three suffixes at base × 1, × 2 and × 3.
        /// </summary>
        internal static Bitmap RemoveButtonImage_x1 => Blank(16);
        internal static Bitmap RemoveButtonImage_x2 => Blank(32);
        internal static Bitmap RemoveButtonImage_x3 => Blank(48);
    }
}
