/*
 * Overwrite prompts for copy requests: ConfirmOverwrite names the item and answers through its
 * callback, and CancelConfirmOverwrite cancels it.
 */
using System;

namespace fennerix
{
	internal interface StorageCopyRequestListener
	{
		void ConfirmOverwrite(StorageCopyRequestBase sender, string itemName, Action<OverwriteConfirmResult, bool> confirmed);
		void CancelConfirmOverwrite(StorageCopyRequestBase sender);
	}
}
