using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Ixvivik.ApplicationServicesClientHelper.DataTypes;
using Ixvivik.ApplicationServicesClientUI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// This shares the "Licence" collection, so it uses the same server and never overlaps the
    /// client tests' changes to the default proxy.
    /// </summary>
    [Collection("Licence")]
    public class LicenceDialogTests
    {
        private readonly LicenceServerFixture fixture;

        public LicenceDialogTests(LicenceServerFixture fixture)
        {
            this.fixture = fixture;
        }

        private static T Field<T>(Form form, string name)
        {
            // The controls are private fields of frmLicenseManagementClient. A renamed control
            // makes GetField return null, and the test then fails with a NullReferenceException.
            return (T)typeof(frmLicenseManagementClient).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Opens the dialog through ShowClientForm on a thread of its own, runs the steps once it
        /// shows, and returns what ShowClientForm hands back (bounded wait).
        /// </summary>
        private ApplicationResponse ShowClientForm(Action<Form> steps)
        {
            ApplicationResponse response = null;
            Exception error = null;
            // ShowClientForm runs the dialog's message loop and blocks until the dialog closes, so
            // it needs a thread of its own.
            Thread ui = new Thread(() =>
            {
                EventHandler idle = null;
                // Idle fires while the loop waits for input. The handler waits until the form is
                // visible, then removes itself, so the steps run only once.
                idle = (sender, e) =>
                {
                    Form form = Application.OpenForms.OfType<frmLicenseManagementClient>().FirstOrDefault();
                    if (form == null || !form.Visible)
                        return;
                    Application.Idle -= idle;
                    try
                    {
                        steps(form);
                    }
                    catch (Exception ex)
                    {
                        // A failing step closes the form so the thread ends. The exception is then
                        // rethrown on the test thread instead of leaving Join to time out.
                        error = ex;
                        form.Close();
                    }
                };
                Application.Idle += idle;
                CustomerInformation customer = new CustomerInformation { CompanyName = "Salon", ContactName = "Ann", Address = "1 High St",
                    Postcode = "AB1 2CD", Phone = "01234 567890", Email = "ann@example.com", Country = "UK" };
                response = new ApplicationServicesClientUI().ShowClientForm(LicenceServerFixture.AppInfo(fixture.Server.Url),
                    new ApplicationGUIInformation { ApplicationSupportNumber = "0800 000000" }, customer, Mode.DefaultLicenseMode);
            });
            ui.Start();
            Assert.True(ui.Join(TimeSpan.FromSeconds(60)), "the dialog did not close");
            if (error != null)
                throw error;
            return response;
        }

        [Fact]
        public void NextGoesToActivationThenAsksTheServerAndShowsItsRefusalOnThePhonePage()
        {
            // These are filled inside the steps and asserted only after the dialog has closed.
            int activationPage = -1, phonePage = -1;
            string shownCode = null;
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // The connectivity check's website probes go to the stand-in as their proxy, not out.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + fixture.Server.Port);
            try
            {
                ApplicationResponse response = ShowClientForm(form =>
                {
                    // The first Next moves from the first page (index 0) to the activation page
                    // (index 1).
                    Field<Button>(form, "cmdNext").PerformClick();
                    activationPage = Field<TabControl>(form, "tbcLicenseClient").SelectedIndex;
                    Field<TextBox>(form, "txtActivationCode").Text = "ACT-LICTEST";
                    // The second Next asks the server. On its refusal the dialog turns to the
                    // phone page (index 3) and shows the code in txtErrorCode.
                    Field<Button>(form, "cmdNext").PerformClick();
                    phonePage = Field<TabControl>(form, "tbcLicenseClient").SelectedIndex;
                    shownCode = Field<TextBox>(form, "txtErrorCode").Text;
                    form.Close();
                });
                // Closing the dialog without a licence returns CancelledLicense.
                Assert.True(response.CancelledLicense);
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
            Assert.Equal(1, activationPage);
            Assert.Equal(3, phonePage);
            Assert.Equal(LicenseServer.Server.Refused.ToString(), shownCode);
        }

        [Fact]
        public void CancelOnTheFirstPageReturnsCancelledLicense()
        {
            ApplicationResponse response = ShowClientForm(form => Field<Button>(form, "cmdBack").PerformClick());

            Assert.True(response.CancelledLicense);
        }
    }
}
