/*
 * Sort keys for a StorageView: Name, Date, Size, Type or None.
 */
using System;

namespace fennerix
{
	internal enum StorageViewSortOrder
	{
		Name,
		Date,
		Size,
		Type,
		None
	}
}
