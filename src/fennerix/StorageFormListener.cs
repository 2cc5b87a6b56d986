/*
 * Tells the owner that a StorageForm has closed.
 */
namespace fennerix
{
	internal interface StorageFormListener
	{
		void Closed(StorageForm sender);
	}
}
