/*
 * Lets a user pick a CSV file of customers, load it into a DataTable, and then insert each row as
 * a customer with optional initial minute purchases. Init fills three combo boxes with
 * Minutes-type products, each headed by a [None] entry holding null. The "..." button sets the
 * file path and enables Load. Load reads the file into _customersTable and enables Import. Import
 * walks the table row by row through ImportCustomer, which calls ImportCustomerMinutes for each
 * minutes column above zero. Per-row failures come back as strings rather than exceptions, are
 * counted on screen and appended to an errors file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using AppTracker.Common.DataTypes;
using AppTracker.Common.Config;
using AppTracker.Common.Helpers;

using AppTrackerUtilities.Helpers;
using AppTracker.Common;

namespace AppTrackerUtilities.Controls
{
    public class ctrImportCustomers : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtImportFile;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cboInitMins1;
        private System.Windows.Forms.ComboBox cboInitMins2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cboInitMins3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button cmdLoad;
        private System.Windows.Forms.Label lblLoadText;
        private System.Windows.Forms.OpenFileDialog ofdImport;
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button cmdLoadFile;
        private System.Windows.Forms.Button cmdImport;
        private System.Windows.Forms.ProgressBar pbrImport;

        private const string DEFAULT_COUNTRYCODE = "";
        private const string DEFAULT_GENDER = "";
        private const int DEFAULT_SKINTYPE = 0;
        private System.Windows.Forms.Label lblProgress;
        private System.Windows.Forms.Label lblImportErrors;
        /// <summary>
        /// Date of birth given to any customer whose DOB cell is blank.
        /// </summary>
        private DateTime DEFAULT_DOB = new DateTime(1980,1,1);

        public ctrImportCustomers()
        {
            InitializeComponent();

            // When AppTrackerUtilitiesMain.DesignMode() reports true, Init and its database query
            // are skipped, leaving the three combo boxes empty.
            if (AppTrackerUtilitiesMain.DesignMode() == true)
                return;

            Init();
        }

        /// <summary>
        /// Each combo starts on a [None] entry whose value is null, so ImportCustomer sees a null
        /// product unless the user picks one; a row with minutes for that slot then fails with a
        /// message.
        /// </summary>
        protected void Init()
        {
            cboInitMins1.Items.Add(new ComboObjectItem("[None]", null));
            cboInitMins2.Items.Add(new ComboObjectItem("[None]", null));
            cboInitMins3.Items.Add(new ComboObjectItem("[None]", null));
            // The same product list goes into all three combos, so one product can be chosen for
            // more than one slot.
            foreach (AT_Product minsProduct in AppTrackerDatabaseHelper.Instance.GetProductsByProductType(ProductType.Minutes))
            {
                cboInitMins1.Items.Add(new ComboObjectItem(minsProduct.Description, minsProduct));
                cboInitMins2.Items.Add(new ComboObjectItem(minsProduct.Description, minsProduct));
                cboInitMins3.Items.Add(new ComboObjectItem(minsProduct.Description, minsProduct));
            }
            cboInitMins1.SelectedIndex = 0;
            cboInitMins2.SelectedIndex = 0;
            cboInitMins3.SelectedIndex = 0;
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lblLoadText = new System.Windows.Forms.Label();
            this.cmdLoad = new System.Windows.Forms.Button();
            this.cboInitMins3 = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.cboInitMins2 = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cboInitMins1 = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmdLoadFile = new System.Windows.Forms.Button();
            this.txtImportFile = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.ofdImport = new System.Windows.Forms.OpenFileDialog();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lblImportErrors = new System.Windows.Forms.Label();
            this.lblProgress = new System.Windows.Forms.Label();
            this.cmdImport = new System.Windows.Forms.Button();
            this.pbrImport = new System.Windows.Forms.ProgressBar();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lblLoadText);
            this.groupBox1.Controls.Add(this.cmdLoad);
            this.groupBox1.Controls.Add(this.cboInitMins3);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.cboInitMins2);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.cboInitMins1);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.cmdLoadFile);
            this.groupBox1.Controls.Add(this.txtImportFile);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(736, 160);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Import Details";
            // 
            // lblLoadText
            // 
            this.lblLoadText.Location = new System.Drawing.Point(416, 24);
            this.lblLoadText.Name = "lblLoadText";
            this.lblLoadText.Size = new System.Drawing.Size(288, 96);
            this.lblLoadText.TabIndex = 10;
            this.lblLoadText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cmdLoad
            // 
            this.cmdLoad.Enabled = false;
            this.cmdLoad.Location = new System.Drawing.Point(656, 128);
            this.cmdLoad.Name = "cmdLoad";
            this.cmdLoad.TabIndex = 9;
            this.cmdLoad.Text = "&Load";
            this.cmdLoad.Click += new System.EventHandler(this.cmdLoad_Click);
            // 
            // cboInitMins3
            // 
            this.cboInitMins3.Location = new System.Drawing.Point(112, 112);
            this.cboInitMins3.Name = "cboInitMins3";
            this.cboInitMins3.Size = new System.Drawing.Size(264, 21);
            this.cboInitMins3.TabIndex = 8;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(8, 116);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(104, 16);
            this.label4.TabIndex = 7;
            this.label4.Text = "Initial Mins Type 3";
            // 
            // cboInitMins2
            // 
            this.cboInitMins2.Location = new System.Drawing.Point(112, 80);
            this.cboInitMins2.Name = "cboInitMins2";
            this.cboInitMins2.Size = new System.Drawing.Size(264, 21);
            this.cboInitMins2.TabIndex = 6;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 84);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(104, 16);
            this.label3.TabIndex = 5;
            this.label3.Text = "Initial Mins Type 2";
            // 
            // cboInitMins1
            // 
            this.cboInitMins1.Location = new System.Drawing.Point(112, 48);
            this.cboInitMins1.Name = "cboInitMins1";
            this.cboInitMins1.Size = new System.Drawing.Size(264, 21);
            this.cboInitMins1.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 52);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(104, 16);
            this.label2.TabIndex = 3;
            this.label2.Text = "Initial Mins Type 1";
            // 
            // cmdLoadFile
            // 
            this.cmdLoadFile.Location = new System.Drawing.Point(376, 20);
            this.cmdLoadFile.Name = "cmdLoadFile";
            this.cmdLoadFile.Size = new System.Drawing.Size(24, 20);
            this.cmdLoadFile.TabIndex = 2;
            this.cmdLoadFile.Text = "...";
            this.cmdLoadFile.Click += new System.EventHandler(this.cmdLoadFile_Click);
            // 
            // txtImportFile
            // 
            this.txtImportFile.Location = new System.Drawing.Point(112, 20);
            this.txtImportFile.Name = "txtImportFile";
            this.txtImportFile.ReadOnly = true;
            this.txtImportFile.Size = new System.Drawing.Size(256, 20);
            this.txtImportFile.TabIndex = 1;
            this.txtImportFile.Text = "";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "Import File";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lblImportErrors);
            this.groupBox2.Controls.Add(this.lblProgress);
            this.groupBox2.Controls.Add(this.cmdImport);
            this.groupBox2.Controls.Add(this.pbrImport);
            this.groupBox2.Location = new System.Drawing.Point(8, 176);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(736, 100);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Progress";
            // 
            // lblImportErrors
            // 
            this.lblImportErrors.ForeColor = System.Drawing.Color.Red;
            this.lblImportErrors.Location = new System.Drawing.Point(376, 48);
            this.lblImportErrors.Name = "lblImportErrors";
            this.lblImportErrors.Size = new System.Drawing.Size(264, 16);
            this.lblImportErrors.TabIndex = 12;
            this.lblImportErrors.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblProgress
            // 
            this.lblProgress.Location = new System.Drawing.Point(88, 48);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(264, 16);
            this.lblProgress.TabIndex = 11;
            this.lblProgress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cmdImport
            // 
            this.cmdImport.Enabled = false;
            this.cmdImport.Location = new System.Drawing.Point(656, 56);
            this.cmdImport.Name = "cmdImport";
            this.cmdImport.TabIndex = 10;
            this.cmdImport.Text = "&Import";
            this.cmdImport.Click += new System.EventHandler(this.cmdImport_Click);
            // 
            // pbrImport
            // 
            this.pbrImport.Location = new System.Drawing.Point(88, 24);
            this.pbrImport.Name = "pbrImport";
            this.pbrImport.Size = new System.Drawing.Size(568, 16);
            this.pbrImport.TabIndex = 0;
            // 
            // ctrImportCustomers
            // 
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "ctrImportCustomers";
            this.Size = new System.Drawing.Size(760, 290);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private void cmdLoadFile_Click(object sender, System.EventArgs e)
        {
            ofdImport.Filter = "CSV File|*.csv";
            ofdImport.FilterIndex = -1;
            // Cancelling clears the path and disables Load, so Load is enabled only while a file
            // is chosen.
            if(ofdImport.ShowDialog() == DialogResult.OK)
            {
                txtImportFile.Text = ofdImport.FileName;
                cmdLoad.Enabled = true;
            }
            else
            {
                txtImportFile.Text = "";
                cmdLoad.Enabled = false;
            }
        }

        /// <summary>
        /// Zero-based column positions in each CSV row; ImportCustomer reads cells by these
        /// indexes, so columns must appear in this order, 0 to 21.
        /// </summary>
        public static int CUSTOMER_NUMBER = 0;
        public static int LASTNAME = 1;
        public static int FIRSTNAME = 2;
        public static int BARCODE = 3;
        public static int ADDRESS = 4;
        public static int POSTCODE = 5;
        public static int COUNTRYCODE = 6;
        public static int DOB = 7;
        public static int GENDER = 8;
        public static int PASSWORD = 9;
        public static int NOTES = 10;
        public static int SKINTYPE = 11;
        public static int HOMETEL = 12;
        public static int WORKTEL = 13;
        public static int MOBILETEL = 14;
        public static int EMAIL = 15;
        public static int ALLOW_EMAIL_CONTACT = 16;
        public static int ALLOW_SMS_CONTACT = 17;
        public static int AGREEMENT_SIGNED = 18;
        public static int INITIAL_MINUTES_1 = 19;
        public static int INITIAL_MINUTES_2 = 20;
        public static int INITIAL_MINUTES_3 = 21;

        /// <summary>
        /// Set by Load and read by Import. If ReadCSVFile returns null, Import is still enabled;
        /// its read of Rows then throws and the catch in cmdImport_Click shows the message in
        /// lblLoadText.
        /// </summary>
        DataTable _customersTable;

        private void cmdLoad_Click(object sender, System.EventArgs e)
        {
            try
            {
                _customersTable = LoadCustomers(txtImportFile.Text);
                if (_customersTable != null)
                    lblLoadText.Text = "Loaded " + _customersTable.Rows.Count + " Customers ";
                lblLoadText.ForeColor = Color.Black;

                cmdImport.Enabled = true;
            }
            catch(Exception ee)
            {
                lblLoadText.Text = "Error: " + ee.Message ;
                lblLoadText.ForeColor = Color.Red;
                // Load failures go to the same errors file as Import. The path has no drive
                // letter, so it resolves against the root of the current drive.
                CSVFileHelper.AppendRecord(@"\Temp\AppTrackerImportErrors.txt", new string[]{"Errors"}, new string[]{ee.Message}, false);
            }
        }


        private void cmdImport_Click(object sender, System.EventArgs e)
        {
            // Import stays disabled for the whole loop and is re-enabled at the end. The re-enable
            // comes after the catch, so it also runs when the loop throws.
            cmdImport.Enabled = false;
            try
            {
                int errorCount = 0;

                // Maximum equals the row count, so Value reaches Maximum after the last row; 250
                // rows end as "Processed 250 of 250". With 0 rows the loop does not run and no
                // error box appears.
                pbrImport.Minimum = 0;
                pbrImport.Maximum = _customersTable.Rows.Count;
                pbrImport.Value = 0;

                foreach (DataRow customerRow in _customersTable.Rows)
                {
                    // An empty string means success. Exceptions inside ImportCustomer's try become
                    // a message, so such a row does not stop the loop; an exception outside that
                    // try reaches the catch below.
                    string res = ImportCustomer(customerRow);
                    pbrImport.Value++;

                    lblProgress.Text = "Processed " + pbrImport.Value + " of " + pbrImport.Maximum;

                    if (res != string.Empty)
                    {
                        errorCount++;
                        lblImportErrors.Text = "Errors  " + errorCount;
                        CSVFileHelper.AppendRecord(@"\Temp\AppTrackerImportErrors.txt", new string[]{"Errors"}, new string[]{res}, false);
                    }
                    // Keeps the progress bar and labels repainting during the loop on the UI
                    // thread. It also lets other events run part way through the loop; Import is
                    // disabled until the loop ends, so a second Import click cannot.
                    Application.DoEvents();
                }

                if (errorCount > 0)
                {
                    MessageBox.Show("Import errors have been written to the file: AppTrackerImportErrors.txt on the root of your machine.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch(Exception ee)
            {
                lblLoadText.Text = "Error: " + ee.Message;
                lblLoadText.ForeColor = Color.Red;
            }
            cmdImport.Enabled = true;
        }

        private DataTable LoadCustomers(string Filename)
        {
            // The path is read from txtImportFile, which cmdLoadFile_Click fills; each DataRow of
            // the result is one customer.
            return CSVFileHelper.ReadCSVFile(txtImportFile.Text, true);           
        }

        private string ImportCustomer(DataRow customerRow)
        {
            AT_Customer customer = new AT_Customer();

            string customerNumber;
            // customerNumber is kept for the error message in the catch. This read sits outside
            // the try, so a failure here ends the whole import in cmdImport_Click.
            customerNumber = customer.Surname = customerRow[CUSTOMER_NUMBER].ToString().Trim();

            try
            {
                // The shared flag comes from configuration, not from the file.
                customer.IsMultiSiteShared = AppTrackerConfig.Config.ApplicationSiteConfig.MultiSiteConfig.DefaultShareCustomer;
                customer.Surname           = customerRow[LASTNAME].ToString().Trim();
                customer.Forename          = customerRow[FIRSTNAME].ToString().Trim();
                customer.Barcode           = customerRow[BARCODE].ToString().Trim();
                customer.Address           = customerRow[ADDRESS].ToString().Trim();
                customer.Postcode          = customerRow[POSTCODE].ToString().Trim();
                customer.CountryCode = customerRow[COUNTRYCODE].ToString().Trim();
                customer.Gender = customerRow[GENDER].ToString().Trim();

                // A blank DOB becomes 1 Jan 1980. Any other value goes through DateTime.Parse with
                // the current culture, so "03/04/1975" is read by the machine's date format, and
                // an unparsable value makes the row fail.
                if (customerRow[DOB].ToString().Trim() == string.Empty)
                    customer.DateOfBirth  = DEFAULT_DOB;
                else
                    customer.DateOfBirth  = DateTime.Parse(customerRow[DOB].ToString().Trim());

                // A blank gender cell falls back to DEFAULT_GENDER.
                if (customerRow[GENDER].ToString().Trim() == string.Empty)
                    customer.Gender = DEFAULT_GENDER;
                else
                    customer.Gender = customerRow[GENDER].ToString().Trim();

                customer.Password          = customerRow[PASSWORD].ToString().Trim();
                customer.Notes             = customerRow[NOTES].ToString().Trim();
                customer.HomeTel           = customerRow[HOMETEL].ToString().Trim();
                customer.WorkTel           = customerRow[WORKTEL].ToString().Trim();
                customer.MobileTel         = customerRow[MOBILETEL].ToString().Trim();
                customer.EmailAddress      = customerRow[EMAIL].ToString().Trim();
                // Only the exact text "1" after trimming counts as true; "Y", "yes" or "true" give
                // false.
                customer.AllowEmailContact = customerRow[ALLOW_EMAIL_CONTACT].ToString().Trim() == "1" ? true : false;
                customer.AllowSMSContact   = customerRow[ALLOW_SMS_CONTACT].ToString().Trim() == "1" ? true : false;
                // The following is used to specify that the customer has signed an agreement about minutes that have already been purchased
                customer.AgreementSigned   = customerRow[AGREEMENT_SIGNED].ToString().Trim() == "1" ? true : false;

                // A blank minutes cell counts as 0. int.Parse accepts whole numbers only, so
                // "12.5" throws. Negative values parse but are skipped by the > 0 checks below.
                int initMinuteAmount1 = 0;
                int initMinuteAmount2 = 0;
                int initMinuteAmount3 = 0;
                if (customerRow[INITIAL_MINUTES_1].ToString().Trim() != string.Empty)
                    initMinuteAmount1 = int.Parse(customerRow[INITIAL_MINUTES_1].ToString().Trim());
                
                if (customerRow[INITIAL_MINUTES_2].ToString().Trim() != string.Empty)
                    initMinuteAmount2 = int.Parse(customerRow[INITIAL_MINUTES_2].ToString().Trim());

                if (customerRow[INITIAL_MINUTES_3].ToString().Trim() != string.Empty)
                    initMinuteAmount3 = int.Parse(customerRow[INITIAL_MINUTES_3].ToString().Trim());

                // The customer is inserted after the minute columns are parsed, so a bad minutes
                // value leaves no customer. A missing product or a failed purchase below still
                // leaves the customer in the database, and the row is reported as an error.
                customer.CustomerID = AppTrackerDatabaseHelper.Instance.InsertCustomer(customer);

                if (initMinuteAmount1 > 0)
                {
                    // Reads the product held by the selected combo entry; the [None] entry holds
                    // null.
                    AT_Product product1Minutes = (AT_Product)((ComboObjectItem)cboInitMins1.Items[cboInitMins1.SelectedIndex]).Value;
                
                    // The catch below turns this exception into the row's error message.
                    if (product1Minutes == null)
                        throw new Exception("No initial minute 1 Product is set");

                    // A failed purchase returns at once, so later minute types for this row are
                    // not attempted.
                    string err = ImportCustomerMinutes(customer, product1Minutes, initMinuteAmount1);
                    if (err != string.Empty)
                        return err;
                }

                if (initMinuteAmount2 > 0)
                {
                    AT_Product product2Minutes = (AT_Product)((ComboObjectItem)cboInitMins2.Items[cboInitMins2.SelectedIndex]).Value;
                
                    if (product2Minutes == null)
                        throw new Exception("No initial minute 2 Product is set");

                    string err = ImportCustomerMinutes(customer, product2Minutes, initMinuteAmount2);
                    if (err != string.Empty)
                        return err;
                }

                if (initMinuteAmount3 > 0)
                {
                    AT_Product product3Minutes = (AT_Product)((ComboObjectItem)cboInitMins3.Items[cboInitMins3.SelectedIndex]).Value;
                
                    if (product3Minutes == null)
                        throw new Exception("No initial minute 3 Product is set");

                    string err = ImportCustomerMinutes(customer, product3Minutes, initMinuteAmount3);
                    if (err != string.Empty)
                        return err;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the try ends up as a single message naming the customer and the
                // first column's value.
                return "Import Customer " + customer.Forename + " " + customer.Surname + " (" + customerNumber + " ) Error: " + ex.Message;
            }
            return "";
        }

        /// <summary>
        /// Records the minutes as one Authorised transaction. Quantity is the minute count and both
        /// totals are one retail price with no discount: a product at 10.00 with 60 minutes gives
        /// Quantity 60, totals 10.00 and the description "&lt;product&gt; x60".
        /// </summary>
        private string ImportCustomerMinutes(AT_Customer customer, AT_Product product, int initialMinutes)
        {
            try
            {
                AT_Transaction transaction = new AT_Transaction();
                transaction.TransactionID   = null;
                transaction.CustomerID      = customer.CustomerID;
                // The expiry is worked out from the product's ExpiryPeriod.
                transaction.ExpiryDate      = AppTrackerPurchaseHelper.GetExpiryDate(product.ExpiryPeriod);
                transaction.ProductID       = product.ProductID;
                transaction.ProductTotal    = product.RetailPrice;
                transaction.PurchaseTotal   = product.RetailPrice;
                transaction.DiscountAmount  = 0;
                transaction.Quantity        = initialMinutes;
                transaction.Description     = product.Description + " x" + initialMinutes;
                transaction.Status          = TransactionStatus.Authorised;
            
                // Passes a one-item list with the customer, Authorised status and
                // PaymentType.Cash; the remaining arguments are null or zero.
                AppTrackerPurchaseHelper.PurchaseProducts(new List<AT_Transaction> { transaction }, 
                                                          null, 
                                                          TransactionStatus.Authorised,
                                                          customer, 
                                                          PaymentType.Cash, 
                                                          0.0d, 
                                                          0.0d,
                                                          null,
                                                          null);
            }
            catch (Exception ex)
            {
                // Failures come back as a message rather than an exception, so ImportCustomer can
                // return it for this row.
                return "Import Customer Minutes " + customer.Forename + " " + customer.Surname + " ( " + product.Description + "  x " + initialMinutes + " mins ) Error: " + ex.Message;
            }
            return "";
        }
    }
}
