/*
 * Image identifiers: the logo, a pair of service and account images for each storage service, a
 * folder image, and toolbar button images.
 */
namespace fennerix
{
	internal enum ImageID
	{
		FennerixLogo,
		Brivelia,
		BriveliaAccount,
		Zalralin,
		ZalralinAccount,
		AmazonS3,
		AmazonS3Account,
		AmazonS3Compatible,
		AmazonS3CompatibleAccount,
		GoogleDrive,
		GoogleDriveAccount,
		Dropbox,
		DropboxAccount,
		Folder,
		BackButton,
		ForwardButton,
		RefreshButton,
		CreateFolderButton,
		FileInformationButton,
		QueueButton,
		IconTypeButton,
		RemoveButton
	}
}
