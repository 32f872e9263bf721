/*
 * Drives a licensing wizard on a tab control: the user enters customer details, may have to accept
 * a license agreement, then enters an activation code. Online activation verifies, registers and
 * fetches a license through the server helper. If that fails, the telephone page takes
 * hand-entered codes, which are checked locally. Each outcome is written into the shared
 * `_AppResponse`, which callers read through GetApplicationInformation. Navigation goes through
 * SelectIndex and PreviousIndex, and the Enter handlers snap the tab control back to SelectIndex.
 * Server calls run on the UI thread between StartProgressThread and StopProgressThread, which
 * switch to the progress page and hide the buttons.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using Ixvivik.ApplicationServicesClientHelper.DataTypes;
using Ixvivik.ApplicationServicesClientHelper;
using Ixvivik.ApplicationServicesClientHelper.ApplicationServicesServer;
namespace Ixvivik.ApplicationServicesClientUI
{
    /// <summary>
    /// Summary description for frmLicenseManagementClient.
    /// </summary>
    public partial class frmLicenseManagementClient : System.Windows.Forms.Form
    {
        /// <summary>
        /// Lets SetControlState re-invoke itself through Control.Invoke when it is called from a
        /// thread other than the one that owns the control.
        /// </summary>
        public delegate void SetControlStateDelegate(System.Windows.Forms.Control control, bool visibility, bool enable);

        TabControl tbcLicenseClient;

        PictureBox pbApplicationImage;
		

        TextBox txtActivationCode;

        Label lblActivationCode;

        Label lblHardwareID;
        TextBox txtHardwareID;

        // Customer Information TabPage
        TabPage tbPhone;
        TabPage tbCustomerInfo;

        Label lblCompanyName;
        Label lblContactName;
        Label lblAddress;
        Label lblPostcode;
        Label lblPhone;
        Label lblEmail;

        TextBox txtCompanyName;
        TextBox txtContactName;
        TextBox txtAddress;
        TextBox txtPostcode;
        TextBox txtPhone;
        TextBox txtEmail;

        TabPage tbUnlock;
		

        // Unlock TabPage

        TextBox txtUnlockHardwareID;

        Label lblUnlockHardwareID;

        Label lblUnlockActivationCode;
        TextBox txtUnlockActivationCode;


        TextBox txtUnlockLicenseCode;
        Label lblUnlockLicenseCode;

        Label lblPhoneActivationCode;
        TextBox txtPhoneLicenseCode;
        Label lblPhoneLicenseCode;
        TextBox txtPhoneHardwareID;
        Label lblPhoneHardwareID;
        TextBox txtPhoneActivationCode;

        TabPage tbProgress;
        Label lblInform;
        ProgressBar pbConnecting;
        Label lblLicense;

        private Container components = null;
		
        ApplicationInformation _AppInfo;

        ApplicationGUIInformation _AppGUI;

        CustomerInformation _CustInfo;

        ApplicationResponse _AppResponse;

        Button cmdNext;
        TextBox txtErrorCode;
        Label lblErrorCode;
        TextBox txtUnlockCustomerCode;

        Label lblUnlockCustomerCode;
        Button cmdBack;
        Label lblWelcome;
        Label lblPhoneTab;
        Label lblCustomerInfo;
        Label lblSupportNumber;
        PictureBox pbBlankTitle;
        Label lblCustomerError;
        Label lblPhoneError;
        Label lblCountry;
        TextBox txtCountry;
        TabPage tbLicenseAgreement;
        RichTextBox rtbLicenseAgreement;
        TabPage tbActivation;

        Label lblActivationError;

        TextBox txtPhoneCustomerCode;
        Label lblPhoneCustomerCode;

        /// <summary>
        /// Hardware identifier that is sent to the server and shown on the activation, phone and
        /// unlock pages. NewLicenseMode replaces it with the edited text only after the admin code
        /// has unlocked txtHardwareID.
        /// </summary>
        private string _HardwareID;
        /// <summary>
        /// Mode values that cmdNext_Click switches on; only 1 and 2 have cases there, so any other
        /// value makes a Next click do nothing.
        /// </summary>
        private enum _Modes
        {
            NewLicenseMode = 1,
            RenewLicenseMode = 2,
            NewLicenseModeWithAgreement = 3,
        }
        /// <summary>
        /// Chosen by SetMode at start-up. CheckLicenseClient resets it to NewLicenseMode so that
        /// the Finish click on the unlock page is routed through NewLicenseMode's LICENSETAB case.
        /// </summary>
        private int _Mode = (int)_Modes.NewLicenseMode;
        /// <summary>
        /// Set once in Init. Typing this sequence into the activation code box unlocks the hardware
        /// ID box for editing.
        /// </summary>
        private string _AdminCode = "";
        LinkLabel lnkTermsUrl;
        CheckBox cboTermsAgree;
        CheckBox cboEULA;

        /// <summary>
        /// Tab forward 
        /// </summary>
        private const int CUSTOMERTAB = 0;
        /// <summary>
        /// These values double as tab control indices, so the page order in tbcLicenseClient must
        /// match them: customer 0, activation 1, unlock 2, phone 3, progress 4, agreement 5.
        /// </summary>
        private const int ACTIVATIONTAB = 1;
        private const int LICENSETAB = 2;
        private const int PHONETAB = 3;
        private const int PROGRESSTAB = 4;
        private const int LICENSEAGREETAB = 5;
        /// <summary>
        /// SelectIndex is the page the wizard logic considers current. PreviousIndex is the single
        /// step of history Back returns to. Only NavigateToTabPage and cmdBack_Click change them.
        /// </summary>
        private int SelectIndex = 0;
        private int PreviousIndex = 0;
		
        /// <summary>
        /// Acts as the stop flag for DoProgressThread: the loop keeps running while this field is
        /// non-null, and StopProgressThread clears it.
        /// </summary>
        private Thread _progressThread = null;
        /// <summary>
        /// True when an agreement file was loaded into rtbLicenseAgreement. It makes the customer
        /// page lead to the agreement page instead of straight to activation.
        /// </summary>
        private bool _LicenseExists=false;
        private bool _HardwareIDUnlocked = false;
        /// <summary>
        /// Every character typed into txtActivationCode, in order and including edits. The field is
        /// never cleared, so the admin code may appear anywhere in the running history.
        /// </summary>
        private string _txtActivationCodeKeyPresses = "";

        #region Form Functions
        /// <summary>
        /// Object Constructor
        /// </summary>
        /// <param name="AppInfo"></param>
        /// <param name="AppGUI"></param>
        /// <param name="CustInfo"></param>
        public frmLicenseManagementClient(ApplicationInformation AppInfo,
            ApplicationGUIInformation AppGUI,
            CustomerInformation CustInfo)
        {
           InitializeComponent();

            _AppInfo = AppInfo;
            _AppGUI = AppGUI;
            _CustInfo = CustInfo;
            _AppResponse = new ApplicationResponse();
            // Init reads and writes designer controls, so it must run after InitializeComponent
            // and after the three information objects are stored.
            Init();
        }

        /// <summary>
        /// Main Initializer building User Interface in runtime
        /// </summary>
        private void Init()
        {
            _AdminCode = Ixvivik.ApplicationServicesClientUI.
                ApplicationServicesClientUIHelper.CreateAdminCode();
            // SetMode has to come before PopulateVariables: in renew mode it fills
            // txtActivationCode, and PopulateVariables then copies that text back into
            // _AppInfo.ActivationCode.
            SetMode();
            // The hardware ID is fetched before PopulateVariables because that method copies
            // _HardwareID into the three hardware ID boxes.
            _HardwareID = ApplicationServicesClientHelper.
                ApplicationServicesHardwareIDHelper.GetHardwareID(_AppInfo);
            PopulateVariables();
            cmdBack.Text = "Cancel";
            lblSupportNumber.Text = _AppGUI.ApplicationSupportNumber;
        }
        /// <summary>		
        /// Sets Mode either New License or Renew License
        /// </summary>
        private void SetMode()
        {
            // Loading the agreement file here only records whether one exists. The agreement page
            // is shown later, from NewLicenseMode.
            if (LoadLicenseFile()) _LicenseExists = true;
            if (ApplicationServicesClientHelper.ApplicationServicesLicenseHelper.VerifyLicenseLocal(_AppInfo))
            {
                // A valid local license counts as renewable only when it has a real activation
                // code and a customer code. A "Trial License" activation code, as set by
                // RegisterCustomer, or an empty customer code keeps the user in new-license mode.
                if ((_AppInfo.ActivationCode == "Trial License") || (_AppInfo.CustomerCode == ""))
                {
                    _Mode = (int)_Modes.NewLicenseMode;
                }
                else
                {
                    _Mode = (int)_Modes.RenewLicenseMode;
                    txtActivationCode.Text = _AppInfo.ActivationCode;
                    txtActivationCode.ReadOnly = true;
                }
            }
            else
            {
                _Mode = (int)_Modes.NewLicenseMode;
            }
        }
        /// <summary>
        /// API Method to get the results from the dialog
        /// </summary>
        /// <param name="AppResponse"></param>
        /// <returns></returns>
        public Ixvivik.ApplicationServicesClientHelper.DataTypes.ApplicationResponse GetApplicationInformation(Ixvivik.ApplicationServicesClientHelper.DataTypes.ApplicationResponse AppResponse)
        {
            // Returns the same response instance that the wizard filled in while it ran; callers
            // read it once the dialog has finished.
            return _AppResponse;
        }
		
        private void CheckLicenseClient(GetLicenseServerResponse getLicenseServerResponse)
        {
            // On success the server's license, customer and activation codes are copied three
            // ways: into the outgoing response, into _AppInfo for local verification, and into the
            // unlock page's text boxes for display.
            if (getLicenseServerResponse.State == BaseServerResponse.ServerStates.Success)
            {
                _AppResponse.LicenseCode = getLicenseServerResponse.LicenseCode;
                txtUnlockLicenseCode.Text = _AppResponse.LicenseCode;
                _AppInfo.LicenseCode = getLicenseServerResponse.LicenseCode;
                _AppInfo.CustomerCode = getLicenseServerResponse.CustomerCode;
                txtUnlockCustomerCode.Text = getLicenseServerResponse.CustomerCode;
                _AppResponse.CustomerCode = getLicenseServerResponse.CustomerCode;
                _AppResponse.ActivationCode = getLicenseServerResponse.ActivationCode;
                _AppInfo.ActivationCode = getLicenseServerResponse.ActivationCode;
                txtUnlockActivationCode.Text = getLicenseServerResponse.ActivationCode;
                _AppResponse.FeatureSet = getLicenseServerResponse.FeatureSet;
                _AppInfo.FeatureSet = getLicenseServerResponse.FeatureSet;
                // Switching to NewLicenseMode means the next Next click, now labelled Finish, is
                // dispatched to NewLicenseMode's LICENSETAB case and runs VerifyInternetLicense.
                _Mode = (int)_Modes.NewLicenseMode;
                cmdNext.Text = "Finish";
                // Back is hidden and disabled so the user cannot leave the unlock page once a
                // license has been issued.
                SetControlState(cmdBack, false, false);
                // LICENSETAB is the Unlock page.
                NavigateToTabPage(LICENSETAB);
            }
            else
            {
                // A failed fetch records the server's state and sends the user to the telephone
                // page to finish manually.
                _AppResponse.State = getLicenseServerResponse.State;
                NavigateToTabPage(PHONETAB);
            }
        }
        /// <summary>
        /// Main connection function to connect to the web server
        /// </summary>
        private void CheckInternetAndActivation()
        {
            // Refreshes _AppInfo.ActivationCode from the activation box and fills every page's
            // display fields before anything is sent.
            PopulateVariables();
            // StartProgressThread changes only the tab control's index, not SelectIndex.
            // SelectIndex therefore still points at the activation page, and the later
            // NavigateToTabPage records that page as PreviousIndex so Back returns to it.
            StartProgressThread();
            if (ApplicationServicesClientServerHelper.CheckInternetAccess())
            {
                VerifyLicenseServerResponse verifylicenseServerResponse = 
                    new Ixvivik.ApplicationServicesClientHelper.ApplicationServicesServer.VerifyLicenseServerResponse();
                verifylicenseServerResponse = ApplicationServicesClientServerHelper.
                    VerifyLicense(_AppInfo, _HardwareID);
                // The verify call is finished, so the progress display is stopped. Each branch
                // below starts its own progress display for its next server call.
                StopProgressThread();
                if (verifylicenseServerResponse.State == BaseServerResponse.ServerStates.Success)
                {
                    // NewCustomer registers the customer first to obtain a customer code.
                    // CustomerExists reuses the customer code the server returned.
                    if (verifylicenseServerResponse.MethodState ==
                        VerifyLicenseMethodStates.NewCustomer)
                    {
                        StartProgressThread();
                        RegisterCustomerNewLicense();
                        GetLicenseServerResponse getLicenseServerResponse = 
                            new Ixvivik.ApplicationServicesClientHelper.ApplicationServicesServer.GetLicenseServerResponse();
                        getLicenseServerResponse = ApplicationServicesClientServerHelper.
                            GetLicense(_AppInfo, _HardwareID);
                        StopProgressThread();
                        CheckLicenseClient(getLicenseServerResponse);
                    }
                    else if (verifylicenseServerResponse.MethodState ==
                        VerifyLicenseMethodStates.CustomerExists)
                    {
                        StartProgressThread();
                        _AppInfo.CustomerCode = verifylicenseServerResponse.CustomerCode;
                        GetLicenseServerResponse getLicenseServerResponse = 
                            new Ixvivik.ApplicationServicesClientHelper.ApplicationServicesServer.GetLicenseServerResponse();
                        getLicenseServerResponse = ApplicationServicesClientServerHelper.
                            GetLicense(_AppInfo, _HardwareID);
                        StopProgressThread();
                        CheckLicenseClient(getLicenseServerResponse);
                    }
                }
                else
                {
                    _AppResponse.State = verifylicenseServerResponse.State;
                    // A failed verification or no internet access opens the telephone page.
                    NavigateToTabPage(PHONETAB);
                }
            }
            else
            {
                _AppResponse.State = BaseServerResponse.ServerStates.NoInternetAccess;
                NavigateToTabPage(PHONETAB);
            }
            // Runs on every path so the buttons are visible again. StopProgressThread only clears
            // the flag, so calling it twice is harmless.
            StopProgressThread();
        }
        /// <summary>
        /// Checks the customer information page contents and sets the
        /// appropriate error status
        /// </summary>
        /// <returns></returns>
        private bool CheckCustomer()
        {
            // Only a page that validates is copied into _CustInfo. That copy matters because
            // PopulateVariables later rewrites the customer boxes from _CustInfo and would
            // otherwise discard the user's edits.
            if (ApplicationServicesClientUIHelper.ValidatePage(tbCustomerInfo))
            {
                UpdateCustomerInformation();
                return true;
            }
            else
            {
                lblCustomerError.Visible = true;
                return false;
            }
        }

        /// <summary>
        /// Registers the customer and stores the returned customer code in _AppInfo for the license
        /// request that follows. The caller asks for a license whatever happens here, and its
        /// CheckLicenseClient call then decides the final page.
        /// </summary>
        private void RegisterCustomerNewLicense()
        {
            RegisterCustomerServerResponse registerCustomerServerResponse = 
                new Ixvivik.ApplicationServicesClientHelper.ApplicationServicesServer.RegisterCustomerServerResponse();
            StartProgressThread();
            registerCustomerServerResponse = 
                ApplicationServicesClientServerHelper.RegisterCustomer(_CustInfo, _AppInfo, _HardwareID);
            // The customer code is copied before the state is checked, so a failed registration
            // still overwrites _AppInfo.CustomerCode with whatever the response holds.
            _AppInfo.CustomerCode = registerCustomerServerResponse.CustomerCode;
            if (registerCustomerServerResponse.State != BaseServerResponse.ServerStates.Success)
            {
                _AppResponse.State = registerCustomerServerResponse.State;
                NavigateToTabPage(PHONETAB);
            }
            StopProgressThread();
        }
        /// <summary>
        /// Handles Next on the telephone page: the three codes entered by hand replace those in
        /// _AppInfo and are checked locally, without contacting the server.
        /// </summary>
        private void VerifyPhoneLicense()
        {
            if (ApplicationServicesClientUIHelper.ValidatePage(tbPhone))
            {
                // Both local checks below read these _AppInfo fields, so they must be assigned
                // before either check runs.
                _AppInfo.ActivationCode = txtPhoneActivationCode.Text;
                _AppInfo.LicenseCode = txtPhoneLicenseCode.Text;
                _AppInfo.CustomerCode = txtPhoneCustomerCode.Text;
                if (ApplicationServicesLicenseHelper.VerifyLicenseLocal(_AppInfo))
                {
                    _AppResponse.State = BaseServerResponse.ServerStates.Success;
                    _AppResponse.ActivationCode = _AppInfo.ActivationCode;
                    _AppResponse.CancelledLicense = false;
                    _AppResponse.CustomerCode = _AppInfo.CustomerCode;
                    _AppResponse.LicenseCode = _AppInfo.LicenseCode;
                    this.Dispose();
                }
                else if (ApplicationServicesLicenseHelper.VerifyRegisterLicenseLocal(_AppInfo))
                {
                    _AppResponse.State = BaseServerResponse.ServerStates.Success;
                    _AppResponse.ActivationCode = _AppInfo.ActivationCode;
                    _AppResponse.CancelledLicense = false;
                    _AppResponse.CustomerCode = _AppInfo.CustomerCode;
                    _AppResponse.LicenseCode = _AppInfo.LicenseCode;
                    this.Dispose();
                }
                else
                {
                    // When both checks fail the form stays open and the license code is cleared
                    // from the response. NewLicenseMode then shows the EmptyResults state in
                    // txtErrorCode.
                    _AppResponse.State = BaseServerResponse.ServerStates.EmptyResults;
                    _AppResponse.LicenseCode = "";
                }
            }
            else
            {
                lblPhoneError.Visible = true;
            }
        }
        /// <summary>
        /// Records in the response whether the license now held in _AppInfo passes either local
        /// check, then disposes the form in every case.
        /// </summary>
        private void VerifyInternetLicense()
        {
            if (ApplicationServicesLicenseHelper.VerifyLicenseLocal(_AppInfo))
            {
                _AppResponse.State = BaseServerResponse.ServerStates.Success;
               
            }
            else if (ApplicationServicesLicenseHelper.VerifyRegisterLicenseLocal(_AppInfo))
            {
                _AppResponse.State = BaseServerResponse.ServerStates.Success;
            }
            else
            {
                _AppResponse.State = BaseServerResponse.ServerStates.Failure;
            }
            this.Dispose();
        }
        /// <summary>
        /// Next stays disabled on the agreement page until cboEULA_CheckedChanged or
        /// cboTermsAgree_CheckedChanged enables it. cmdBack_Click re-enables it when the user backs
        /// out of that page.
        /// </summary>
        private void LicenseFileMode()
        {
            cmdBack.Text = "Back";
            cmdNext.Enabled = false;
            NavigateToTabPage(LICENSEAGREETAB);
        }
        /// <summary>
        /// Runs the new-license step for the current logical page, SelectIndex. Each case either
        /// validates the page and moves on, or finishes the wizard.
        /// </summary>
        private void NewLicenseMode()
        {
            switch (SelectIndex)
            {
                case CUSTOMERTAB:
                    {
                        if (CheckCustomer())
                        {
                            if (_LicenseExists == true)
                            {
                                LicenseFileMode();
                            }
                            else
                            {
                                cmdBack.Text = "Back";
                                cmdNext.Text = "Next";
                                NavigateToTabPage(ACTIVATIONTAB);
                            }
                        }
                        break;
                    }

                case ACTIVATIONTAB:
                    {
                        if (ApplicationServicesClientUIHelper.ValidatePage(tbActivation))
                        {
                            // The edited hardware ID is used only once the admin code has unlocked
                            // the box; otherwise the ID computed in Init stays in use.
                            if(_HardwareIDUnlocked)
                                 _HardwareID = txtHardwareID.Text;
                            PopulateVariables();
                            CheckInternetAndActivation();
                        }
                        else
                        {
                            lblActivationError.Visible = true;
                        }
                        break;
                    }
                case LICENSETAB:
                    {
                        VerifyInternetLicense();
                        break;
                    }
                case PHONETAB:
                    {
                        VerifyPhoneLicense();
                        break;
                    }
                case LICENSEAGREETAB:
                    {
                        cmdBack.Text = "Back";
                        cmdNext.Text = "Next";
                        NavigateToTabPage(ACTIVATIONTAB);
                        break;
                    }
                default:
                    {
                        MessageBox.Show("Invalid Selection");
                        break;
                    }
            }
            // Runs after every case, so the error box shows the latest response state, including a
            // state recorded by an earlier step.
            txtErrorCode.Text = _AppResponse.State.ToString();
        }
        /// <summary>
        /// Renew path: with a valid local license it asks the server for a license again. On
        /// success CheckLicenseClient and VerifyInternetLicense run in turn, and
        /// VerifyInternetLicense disposes the form.
        /// </summary>
        private void RenewLicenseMode()
        {
            StartProgressThread();

            // If the local license no longer verifies there is nothing to renew online, so the
            // state is set to LicenseVerificationFailed and the phone page is shown.
            if (ApplicationServicesLicenseHelper.VerifyLicenseLocal(_AppInfo))
            {
                GetLicenseServerResponse getLicenseServerResponse =
                    new Ixvivik.ApplicationServicesClientHelper.ApplicationServicesServer.GetLicenseServerResponse();
                getLicenseServerResponse = ApplicationServicesClientServerHelper.GetLicense(_AppInfo, _HardwareID);
                if (getLicenseServerResponse.State == BaseServerResponse.ServerStates.Success)
                {
                    CheckLicenseClient(getLicenseServerResponse);
                    VerifyInternetLicense();
                    NavigateToTabPage(LICENSETAB);
                }
                else
                {
                    _AppResponse.State = getLicenseServerResponse.State;
                    txtErrorCode.Text = _AppResponse.State.ToString();
                    // The license code is cleared so that a later local check, for example in the
                    // Closing handler, cannot pass with the old license.
                    _AppInfo.LicenseCode = "";
                    NavigateToTabPage(PHONETAB);
                }
            }
            else
            {
                _AppResponse.State = BaseServerResponse.ServerStates.LicenseVerificationFailed;
                NavigateToTabPage(PHONETAB);
            }
            StopProgressThread();
        }
		
        private void RegisterCustomerOnly()
        {
            RegisterCustomerServerResponse registerCustomerServerResponse = 
                new Ixvivik.ApplicationServicesClientHelper.ApplicationServicesServer.RegisterCustomerServerResponse();
            StartProgressThread();
            registerCustomerServerResponse = 
                ApplicationServicesClientServerHelper.RegisterCustomer(_CustInfo, _AppInfo, _HardwareID);
            if (registerCustomerServerResponse.State == BaseServerResponse.ServerStates.Success)
            {
                _AppResponse.State = registerCustomerServerResponse.State;
                _AppResponse.CustomerCode = registerCustomerServerResponse.CustomerCode;
            }
            StopProgressThread();
        }
        /// <summary>
        /// Locks the activation box to the "Trial License" value. SetMode keeps a license holding
        /// that value in new-license mode.
        /// </summary>
        internal void RegisterCustomer()
        {
            txtActivationCode.ReadOnly = true;
            txtActivationCode.Text = "Trial License";
        }

        #endregion

        #region All Event Controls
        private void frmLicenseManagementClient_Load(object sender, System.EventArgs e)
        {
            txtCompanyName.Focus();
            pbApplicationImage.Image = _AppGUI.ApplicationImage;
            // The terms checkbox and link are shown only when a terms URL is configured. That
            // visibility also decides whether cboEULA alone can enable Next.
            if (!string.IsNullOrEmpty(_AppInfo.TermsUrl))
            {
                cboTermsAgree.Visible = true;
                lnkTermsUrl.Visible = true;
            }
            else
            {
                cboTermsAgree.Visible = false;
                lnkTermsUrl.Visible = false;
            }
        }
        private void cmdNext_Click(object sender, System.EventArgs e)
        {
            // Leaving the customer page clears both agreement boxes, so the agreement has to be
            // accepted again on each pass through that page.
            if (SelectIndex == CUSTOMERTAB)
            {
                cboEULA.Checked = false;
                cboTermsAgree.Checked = false;
            }
            // The mode chosen in SetMode, or reset by CheckLicenseClient, decides which step
            // handler processes the click.
            switch (_Mode)
            {
                case (int)_Modes.NewLicenseMode:
                    {
                        NewLicenseMode();
                        break;
                    }
                case (int)_Modes.RenewLicenseMode:
                    {
                        RenewLicenseMode();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return;
        }

        private void cmdBack_Click(object sender, System.EventArgs e)
        {
            // Back on the customer page acts as Cancel: the response is marked cancelled and the
            // form is disposed.
            if (SelectIndex == CUSTOMERTAB)
            {
                _AppResponse.State = BaseServerResponse.ServerStates.LicensingCancelled;
                _AppResponse.CancelledLicense = true;
                this.Dispose();
            }
            // Restores Next, which LicenseFileMode disabled on entering the agreement page.
            if (SelectIndex == LICENSEAGREETAB)
            {
                cmdNext.Enabled = true;
            }
            // Only one step of history is kept, so when the target equals the current page the
            // target falls back to the customer page. For example, after Back from the phone page
            // to the activation page both indices are 1, and a second Back goes to page 0.
            if (SelectIndex == PreviousIndex)
            {
                PreviousIndex = 0;
            }
            SelectIndex = PreviousIndex;
            tbcLicenseClient.SelectedIndex = PreviousIndex;
            if (SelectIndex == CUSTOMERTAB)
            {
                cmdBack.Text = "Cancel";
            }
            return;
        }

        /// <summary>
        /// Decides the final response state when the form closes. A license that passes either
        /// local check counts as success; anything else is reported as closed and cancelled.
        /// </summary>
        private void frmLicenseManagementClient_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (ApplicationServicesLicenseHelper.VerifyLicenseLocal(_AppInfo))
            {
                _AppResponse.State = BaseServerResponse.ServerStates.Success; // Licensing Success
                this.Dispose();
            }
            else if (ApplicationServicesLicenseHelper.VerifyRegisterLicenseLocal(_AppInfo))
            {
                _AppResponse.State = BaseServerResponse.ServerStates.Success; // Registered Success
                this.Dispose();
            }
            else
            {
                _AppResponse.State = BaseServerResponse.ServerStates.LicensingClosed; // Licensing Cancelled
                _AppResponse.CancelledLicense = true;
                this.Dispose();
            }
        }

        /// <summary>
        /// Every keystroke is appended to the history and the whole history is searched for the
        /// admin code. A match makes the hardware ID box editable and sets the flag that
        /// NewLicenseMode checks.
        /// </summary>
        private void txtActivationCode_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            _txtActivationCodeKeyPresses += e.KeyChar.ToString();
            if (_txtActivationCodeKeyPresses.IndexOf(_AdminCode) > -1)
            {
                txtHardwareID.ReadOnly = false;
                _HardwareIDUnlocked = true;
            }
        }
        private void cboEULA_CheckedChanged(object sender, System.EventArgs e)
        {
            // Next is enabled when the EULA box is checked and the terms box is either hidden or
            // checked. Example: with no terms URL the terms box is hidden, so checking the EULA
            // box alone enables Next.
            if ((cboEULA.Checked && !cboTermsAgree.Visible) || (cboEULA.Checked && cboTermsAgree.Checked))
            {
                cmdNext.Enabled = true;
            }
            else
            {
                cmdNext.Enabled = false;
            }
        }

        private void cboTermsAgree_CheckedChanged(object sender, System.EventArgs e)
        {
            // Both boxes must be checked here. This handler applies when the terms box is visible,
            // that is, when a terms URL is set.
            if (cboEULA.Checked && cboTermsAgree.Checked)
            {
                cmdNext.Enabled = true;
            }
            else
            {
                cmdNext.Enabled = false;
            }
        }
        #endregion

        #region User Interface Controls
        /// <summary>
        /// Shows the progress page and hides both buttons so no click can start a second step while
        /// a blocking server call runs on the UI thread.
        /// </summary>
        protected void StartProgressThread()
        {
            tbcLicenseClient.SelectedIndex = PROGRESSTAB;
            cmdBack.Visible = false;
            cmdNext.Visible = false;
            // Pumps pending messages so the progress page is painted before the caller's server
            // request blocks the UI thread.
            Application.DoEvents();
            _progressThread = new Thread(new ThreadStart(DoProgressThread));
            _progressThread.Start();
        }

        /// <summary>
        /// Clearing _progressThread ends the DoProgressThread loop within about one 250 ms sleep.
        /// The buttons are shown again, but the current tab is left for the caller to change.
        /// </summary>
        protected void StopProgressThread()
        {
            cmdBack.Visible = true;
            cmdNext.Visible = true;
            if (_progressThread != null)
            {
                _progressThread = null;
            }
        }

        /// <summary>
        /// The loop tests the shared field, not its own thread object. A nested Start, such as the
        /// one inside RegisterCustomerNewLicense, replaces the field with a new thread, and a
        /// single Stop then ends every running loop at once.
        /// </summary>
        private void DoProgressThread()
        {
            pbConnecting.Maximum = 100;
            pbConnecting.Value = 0;
            int i = 0;
            while (_progressThread != null)
            {
                Thread.Sleep(250);
                i++;
                if (i >= 99) i = 0;
                Application.DoEvents();
            }
            Application.DoEvents();
        }

        /// <summary>
        /// Each page's Enter handler calls VerifyCorrectTabPage, so choosing a tab header directly
        /// is undone and the wizard stays on SelectIndex.
        /// </summary>
        private void tbCustomerInfo_Enter(object sender, System.EventArgs e)
        {
            VerifyCorrectTabPage();
        }

        private void tbActivation_Enter(object sender, System.EventArgs e)
        {
            VerifyCorrectTabPage();
        }
		

        private void tbUnlock_Enter(object sender, System.EventArgs e)
        {
            VerifyCorrectTabPage();
        }
        private void tbPhone_Enter(object sender, System.EventArgs e)
        {
            VerifyCorrectTabPage();
        }
		
        #endregion

        #region Page Navigation
        /// <summary>
        /// Verifys the corrent tabpage if it is not showing the correct
        /// tabpage
        /// </summary>
        private void VerifyCorrectTabPage()
        {
            // Resetting SelectedIndex re-enters the target page, whose Enter handler runs this
            // check again. Because the indices then match, it stops after one round.
            if (SelectIndex != tbcLicenseClient.SelectedIndex)
            {
                tbcLicenseClient.SelectedIndex = SelectIndex;
            }
        }
        /// <summary>
        /// Maintain the similarities between all the pages
        /// </summary>
        private void PopulateVariables()
        {
            // The same hardware ID and activation code are shown on the activation, phone and
            // unlock pages.
            txtHardwareID.Text = _HardwareID;
            txtPhoneHardwareID.Text = _HardwareID;
            txtUnlockHardwareID.Text = _HardwareID;
            // Reads from the text box into _AppInfo, unlike the other lines here, so the
            // activation code typed on the activation page becomes the one sent to the server.
            _AppInfo.ActivationCode = txtActivationCode.Text;
            txtPhoneActivationCode.Text = _AppInfo.ActivationCode;
            txtUnlockActivationCode.Text = _AppInfo.ActivationCode;
            PopulateCustomerInformation();
        }
		
        /// <summary>
        /// Maintains co-ordination of variables between the variables and
        /// the varibles in the CustInfo object
        /// </summary>
        private void PopulateCustomerInformation()
        {
            // Copies _CustInfo into the boxes. Edits not yet saved by UpdateCustomerInformation
            // are overwritten by this copy.
            txtCompanyName.Text = _CustInfo.CompanyName;
            txtContactName.Text = _CustInfo.ContactName;
            txtAddress.Text = _CustInfo.Address;
            txtPostcode.Text = _CustInfo.Postcode;
            txtPhone.Text = _CustInfo.Phone;
            txtEmail.Text = _CustInfo.Email;
            txtCountry.Text = _CustInfo.Country;
        }
		
        /// <summary>
        /// Populates the Customer object with whatever is in the variables;
        /// </summary>
        private void UpdateCustomerInformation()
        {
            // The reverse of PopulateCustomerInformation. CheckCustomer calls it only after the
            // customer page validates.
            _CustInfo.Address = txtAddress.Text;
            _CustInfo.CompanyName = txtCompanyName.Text;
            _CustInfo.ContactName = txtContactName.Text;
            _CustInfo.Country = txtCountry.Text;
            _CustInfo.Email = txtEmail.Text;
            _CustInfo.Phone = txtPhone.Text;
            _CustInfo.Postcode = txtPostcode.Text;
        }

        /// <summary>
        /// Navigates the user to another tabpage
        /// </summary>
        /// <param name="newTabPage"></param>
        private void NavigateToTabPage(int newTabPage)
        {
            // The page being left is stored as PreviousIndex before the target becomes current,
            // which gives cmdBack_Click its one step of history.
            PreviousIndex = SelectIndex;
            SelectIndex = newTabPage;
            tbcLicenseClient.SelectedIndex = newTabPage;
        }

        private bool LoadLicenseFile()
        {
            try
            {
                if (System.IO.File.Exists(_AppInfo.LicenseAgreementPath))
                {
                    // Any exception while checking or loading the file, such as an unreadable path
                    // or invalid RTF, is caught and treated as no agreement, so the agreement page
                    // is skipped.
                    rtbLicenseAgreement.LoadFile(_AppInfo.LicenseAgreementPath, RichTextBoxStreamType.RichText);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch { return false; }
        }

        protected void SetControlState(Control control, bool visibility, bool enable)
        {
            // When called from a non-UI thread the call is re-dispatched to the control's owning
            // thread, and this thread returns without changing anything itself.
            if (control.InvokeRequired)
            {
                control.Invoke(new SetControlStateDelegate(SetControlState), new object[] { control, visibility, enable });
                return;
            }
            control.Visible = visibility;
            control.Enabled = enable;
        }
        #endregion

        private void lnkTermsUrl_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Passes the configured terms URL to Process.Start, which opens it with the operating
            // system's default handler.
            System.Diagnostics.Process.Start(_AppInfo.TermsUrl);
        }
    }
}
