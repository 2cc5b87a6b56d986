/*
 * Public enum of view layouts: List or Icon.
 */
namespace fennerix
{
	public enum StorageViewType
	{
		List,
		Icon
	}
}
