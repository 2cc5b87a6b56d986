/*
 * Language choices as an enum: System, En and Ja.
 */
using Lib;

namespace fennerix
{
	internal enum Language
	{
		System,
		En,
		Ja
	}
}
