/*
 * Receives a License's state changes, with both the previous and the new LicenseState.
 */
using System.Windows.Forms;

namespace fennerix
{
	internal interface LicenseListener
	{
		void licenseStateChanged(License sender, LicenseState oldState, LicenseState newState);
	}
}
