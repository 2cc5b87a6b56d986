/*
 * Four icon sizes as an enum, ordered from Small to ExtraLarge.
 */
using System.Windows.Forms;

namespace fennerix
{
	internal enum IconSize
	{
		Small,
		Middle,
		Large,
		ExtraLarge
	}
}
