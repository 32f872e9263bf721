/*
 * Opens the license management form as a modal dialog, first calling RegisterCustomer when
 * registration mode is requested, and returns a response filled from the form once it closes.
 */
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Ixvivik.ApplicationServicesClientHelper.DataTypes;

namespace Ixvivik.ApplicationServicesClientUI
{
	public class ApplicationServicesClientUI
	{
		public ApplicationResponse ShowClientForm ( ApplicationInformation AppInformation, ApplicationGUIInformation AppGUI, CustomerInformation CustInfo, Mode mode)
		{
			frmLicenseManagementClient lmc = new frmLicenseManagementClient(AppInformation, AppGUI, CustInfo);
			if (mode == Mode.RegisterCustomerMode)
			{
				lmc.RegisterCustomer();
			}
			lmc.ShowDialog();
			ApplicationResponse aResponse = new ApplicationResponse();
			// The response is read from the form before Dispose, while the form's state is still
			// available.
			aResponse = lmc.GetApplicationInformation(aResponse);
			lmc.Dispose();
			return aResponse;
		}
	}
}
