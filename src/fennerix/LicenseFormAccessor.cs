/*
 * Callbacks a LicenseForm calls on its owner: close that form, or open the purchase URL.
 */
namespace fennerix
{
	internal interface LicenseFormAccessor
	{
		void LicenseFormClose(LicenseForm sender);
		void OpenPurchaseURL();
	}
}
