/*
 * Item states as an enum: Normal, or Creating, Deleting, Uploading or Renaming.
 */
namespace fennerix
{
	internal enum StorageItemState
	{
		Normal,
		Creating,
		Deleting,
		Uploading,
		Renaming
	}
}
