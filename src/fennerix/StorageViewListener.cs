/*
 * Receives activation, selection changes and error alerts, the last with a closed handler, from a
 * StorageView.
 */
using System;

namespace fennerix
{
	internal interface StorageViewListener
	{
		void Activate(StorageView sender, StorageItem item);
		void SelectionChanged(StorageView sender);
		void Alert(StorageError storageError, Action closedHandler);
	}
}
