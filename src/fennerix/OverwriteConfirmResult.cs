/*
 * Answers passed to the StorageCopyRequestListener.ConfirmOverwrite callback: Both, Abort or
 * Overwrite.
 */
namespace fennerix
{
	internal enum OverwriteConfirmResult
	{
		Both,
		Abort,
		Overwrite,
	}
}
