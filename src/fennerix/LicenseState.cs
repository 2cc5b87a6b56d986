/*
 * Three license states, passed as old and new values to LicenseListener.
 */
namespace fennerix
{
	internal enum LicenseState
	{
		Free,
		Payed,
		Licensed
	}
}
