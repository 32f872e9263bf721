/*
 * Imports categories, products, customers, bookable items, bookings, product purchases and initial
 * minutes from CSV files in one chosen folder into the application database. Choosing a folder
 * records which of the seven fixed file names exist there. Load reads each present file into a
 * cached DataTable and sets its ready flag, and Import then runs the per-file loops in a set
 * order. Earlier loops fill dictionaries from CSV ref IDs to new database IDs, and later loops
 * resolve their references through them, so the order of the Import calls matters. Row failures
 * come back as strings, are counted on screen and are appended to an error file under \Temp.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.IO;

using AppTracker.Common;
using AppTracker.Common.Config;
using AppTracker.Common.Helpers;
using AppTracker.Common.DataTypes;
using AppTracker.Common.DataTypes.Tanning;
using Ixvivik.IxvivikCommon.GeneralHelper;
using System.Xml.Serialization;

namespace AppTrackerUtilities.Controls
{
    /// <summary>
    /// A user control whose buttons drive the flow in order: the folder button, then Load, then
    /// Import. Import is enabled only by a Load whose first present file was read without error.
    /// The nested classes at the end give the XML shape read from a bookable item's config column.
    /// </summary>
    public class ctrImport : System.Windows.Forms.UserControl
    {
        // Category CSV
        public static int CATEGORY_CATEGORYREFID = 0;
        /// <summary>
        /// Zero-based column positions, read with DataRow[int] in the import methods below, so each
        /// CSV's columns must come in exactly this order; the rows are read by position, not by
        /// header name. This group is read by ImportCategory.
        /// </summary>
        public static int CATEGORY_CATEGORYCODE = 1;
        public static int CATEGORY_DESCRIPTION = 2;
        public static int CATEGORY_BOOKABLE = 3;
        public static int CATEGORY_PARENTCATEGORY = 4;
        public static int CATEGORY_BOOKINGTYPE = 5;
        public static int CATEGORY_CONFIG = 6;

        // Product CSV
        public static int PRODUCT_PRODUCTREFID = 0;
        /// <summary>
        /// Product columns, read by ImportProduct. The booking type column sits last at 17, after
        /// the config column, and is read only when a product's category ref ID is not already
        /// mapped.
        /// </summary>
        public static int PRODUCT_ITEMCODE = 1;
        public static int PRODUCT_BARCODE = 2;
        public static int PRODUCT_CATEGORYREFID = 3;
        public static int PRODUCT_DESCRIPTION = 4;
        public static int PRODUCT_RETAILPRICE = 5;
        public static int PRODUCT_TRADEPRICE = 6;
        public static int PRODUCT_PRODUCTTYPE = 7;
        public static int PRODUCT_ITEMTYPE = 8;
        public static int PRODUCT_DURATION = 9;
        public static int PRODUCT_PACKQUANTITY = 10;
        public static int PRODUCT_MONITOR_STOCK = 11;
        public static int PRODUCT_CURRENT_STOCK = 12;
        public static int PRODUCT_LOW_STOCK_WARNING = 13;
        public static int PRODUCT_DEFAULT_RESTOCK = 14;
        public static int PRODUCT_EXPIRYPERIOD = 15;
        public static int PRODUCT_CONFIG = 16;
        public static int PRODUCT_BOOKINGTYPE = 17;

        // Customer CSV
        public static int CUSTOMER_REFID = 0;
        /// <summary>
        /// Customer columns, read by ImportCustomer. The date of birth, gender and skin type cells
        /// fall back to defaults when blank. The two contact flags and the agreement flag must hold
        /// text that Convert.ToBoolean accepts.
        /// </summary>
        public static int CUSTOMER_LASTNAME = 1;
        public static int CUSTOMER_FIRSTNAME = 2;
        public static int CUSTOMER_BARCODE = 3;
        public static int CUSTOMER_ADDRESS = 4;
        public static int CUSTOMER_POSTCODE = 5;
        public static int CUSTOMER_COUNTRYCODE = 6;
        public static int CUSTOMER_DOB = 7;
        public static int CUSTOMER_GENDER = 8;
        public static int CUSTOMER_PASSWORD = 9;
        public static int CUSTOMER_NOTES = 10;
        public static int CUSTOMER_SKINTYPE = 11;
        public static int CUSTOMER_HOMETEL = 12;
        public static int CUSTOMER_WORKTEL = 13;
        public static int CUSTOMER_MOBILETEL = 14;
        public static int CUSTOMER_EMAIL = 15;
        public static int CUSTOMER_ALLOW_EMAIL_CONTACT = 16;
        public static int CUSTOMER_ALLOW_SMS_CONTACT = 17;
        public static int CUSTOMER_AGREEMENT_SIGNED = 18;

        // BookableItem CSV
        public static int BOOKABLEITEM_BOOKABLEREFID = 0;
        /// <summary>
        /// Bookable item columns. The config column holds XML in the shape of the nested
        /// BookableItemConfig class, and the booking type decides whether the tan tracking part of
        /// it is carried over.
        /// </summary>
        public static int BOOKABLEITEM_USERREFID = 1;
        public static int BOOKABLEITEM_BOOKINGTYPE = 2;
        public static int BOOKABLEITEM_ITEMTYPE = 3;
        public static int BOOKABLEITEM_DESCRIPTION = 4;
        public static int BOOKABLEITEM_CONFIG = 5;

        // Booking CSV
        public static int BOOKING_BOOKINGREFID = 0;
        /// <summary>
        /// Booking columns. Several rows may share one booking ref ID, and ImportBookings groups
        /// them into a single booking. The customer, product and bookable ref columns are resolved
        /// through the maps filled by the earlier imports.
        /// </summary>
        public static int BOOKING_CUSTOMERREFID = 1;
        public static int BOOKING_USERREFID = 2;
        public static int BOOKING_BOOKINGTYPE = 3;
        public static int BOOKING_PRODUCTREFID = 4;
        public static int BOOKING_RECURRINGCOUNT = 5;
        public static int BOOKING_DURATION = 6;
        public static int BOOKING_BOOKABLEREFID = 7;
        public static int BOOKING_BOOKINGDATE = 8;
        public static int BOOKING_SOURCE = 9;
        public static int BOOKING_PAIDSTATUS = 10;
        public static int BOOKING_SMSID = 11;
        public static int BOOKING_EMAILID = 12;

        // Product Purchases CSV
        public static int PRODUCTPURCHASE_PRODUCTREFID = 0;
        /// <summary>
        /// Product purchase columns. The quantity remaining is subtracted from the product's pack
        /// quantity to give the quantity used.
        /// </summary>
        public static int PRODUCTPURCHASE_CUSTOMERREFID = 1;
        public static int PRODUCTPURCHASE_BOOKINGTYPE = 2;
        public static int PRODUCTPURCHASE_QUANTITYREMAINING = 3;
        public static int PRODUCTPURCHASE_EXPIRYDATE = 4;

        // Initial Minutes
        public static int INITIALMINS_CUSTOMERREFID = 0;
        /// <summary>
        /// Initial minutes columns. The cell at INITIALMINS_ITEMTYPE is passed as an item code to
        /// GetProductIDByItemCode, and the minutes value may carry decimals, which are rounded.
        /// </summary>
        public static int INITIALMINS_ITEMTYPE = 1;
        public static int INITIALMINS_INITIALMINSVALUE = 2;

        /// <summary>
        /// Date of birth stored for a customer whose date of birth cell is blank.
        /// </summary>
        private DateTime DEFAULT_DOB = new DateTime(1980, 01, 01);
        private const string DEFAULT_COUNTRYCODE = "";
        /// <summary>
        /// Gender stored when a customer's gender cell is blank.
        /// </summary>
        private const string DEFAULT_GENDER = "";
        private const int DEFAULT_SKINTYPE = 0;

        #region Checks
        /// <summary>
        /// Set by CheckCSVFilesAvailable each time a folder is chosen: true when the matching file
        /// exists in it. cmdLoad_Click reads only the files whose flag is set.
        /// </summary>
        private bool BookableItemsPresent;
        private bool BookingsPresent;
        private bool CategoriesPresent;
        private bool CustomersPresent;
        private bool InitialMinutesPresent;
        private bool ProductsPresent;
        private bool ProductPurchasesPresent;
        /// <summary>
        /// Set by the Load methods: true once the file was read into its table, false when reading
        /// threw. Choosing another folder does not reset them. cmdImport_Click checks them
        /// alongside the Present flags and also uses them as the dependency checks between imports.
        /// </summary>
        private bool CategoriesReadyToImport;
        private bool ProductsReadyToImport;
        private bool CustomersReadyToImport;
        private bool BookableItemsReadyToImport;
        private bool BookingsReadyToImport;
        private bool ProductPurchasesReadyToImport;
        private bool InitialMinsReadyToImport;
        #endregion

        #region REF to IDs
        /// <summary>
        /// Maps from a trimmed CSV ref ID to the database ID returned by the insert for that row.
        /// Each import adds to them after a successful insert, and later imports index them. A
        /// missing key throws KeyNotFoundException, which the row's catch turns into an error. The
        /// category map also receives parent ref IDs and product fallbacks. Nothing in this class
        /// clears them, so entries stay for the control's lifetime.
        /// </summary>
        private Dictionary<string, string> _categoryRefIDstoIDs = new Dictionary<string, string>();
        private Dictionary<string, string> _customerRefIDstoIDs = new Dictionary<string, string>();
        private Dictionary<string, string> _bookableItemRefIDstoIDs = new Dictionary<string, string>();
        private Dictionary<string, string> _productRefIDstoIDs = new Dictionary<string, string>();
        #endregion

        #region GUI variables
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtImportDirectory;
        private System.Windows.Forms.Button cmdLoad;
        private System.Windows.Forms.Label lblLoadText;
        private System.Windows.Forms.FolderBrowserDialog fbdChooseDirectory;
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button cmdLoadDirectory;
        private Button cmdImport;
        private ProgressBar pbrImport;
        private Label lblImportErrors;
        private Label lblProgress;
        #endregion

        // Cached tables
        private DataTable _bookableItemsTable;
        /// <summary>
        /// Tables filled by the Load methods and read by the matching Import loops; each is
        /// replaced on the next Load of its file. _categoriesTable is also scanned by
        /// ImportCategory to see whether a parent ref ID names a row of the file.
        /// </summary>
        private DataTable _bookingsTable;
        private DataTable _categoriesTable;
        private DataTable _customersTable;
        private DataTable _productsTable;
        private DataTable _productPurchasesTable;
        private DataTable _initalMinsTable;

        /// <summary>
        /// Builds the designer layout first, then calls Init only when not running inside the
        /// designer.
        /// </summary>
        public ctrImport()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            if (AppTrackerUtilitiesMain.DesignMode())
                return;

            Init();
        }

        protected void Init()
        {
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Standard dispose pattern: designer components are released only on an explicit
            // Dispose, not from a finalizer, and then the base control disposes itself.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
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
            this.cmdLoadDirectory = new System.Windows.Forms.Button();
            this.txtImportDirectory = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.fbdChooseDirectory = new System.Windows.Forms.FolderBrowserDialog();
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
            this.groupBox1.Controls.Add(this.cmdLoadDirectory);
            this.groupBox1.Controls.Add(this.txtImportDirectory);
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
            this.lblLoadText.Location = new System.Drawing.Point(11, 50);
            this.lblLoadText.Name = "lblLoadText";
            this.lblLoadText.Size = new System.Drawing.Size(386, 96);
            this.lblLoadText.TabIndex = 10;
            this.lblLoadText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cmdLoad
            // 
            this.cmdLoad.Enabled = false;
            this.cmdLoad.Location = new System.Drawing.Point(420, 123);
            this.cmdLoad.Name = "cmdLoad";
            this.cmdLoad.Size = new System.Drawing.Size(75, 23);
            this.cmdLoad.TabIndex = 9;
            this.cmdLoad.Text = "&Load";
            this.cmdLoad.Click += new System.EventHandler(this.cmdLoad_Click);
            // 
            // cmdLoadDirectory
            // 
            this.cmdLoadDirectory.Location = new System.Drawing.Point(376, 20);
            this.cmdLoadDirectory.Name = "cmdLoadDirectory";
            this.cmdLoadDirectory.Size = new System.Drawing.Size(24, 20);
            this.cmdLoadDirectory.TabIndex = 2;
            this.cmdLoadDirectory.Text = "...";
            this.cmdLoadDirectory.Click += new System.EventHandler(this.cmdLoadDirectory_Click);
            // 
            // txtImportDirectory
            // 
            this.txtImportDirectory.Location = new System.Drawing.Point(112, 20);
            this.txtImportDirectory.Name = "txtImportDirectory";
            this.txtImportDirectory.ReadOnly = true;
            this.txtImportDirectory.Size = new System.Drawing.Size(256, 20);
            this.txtImportDirectory.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(98, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Import Directory";
            // 
            // fbdChooseDirectory
            // 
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
            this.cmdImport.Size = new System.Drawing.Size(75, 23);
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
            // ctrImport
            // 
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "ctrImport";
            this.Size = new System.Drawing.Size(760, 290);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Picks the import folder. On OK the path is shown, Load is enabled and the file check
        /// runs at once, so the label lists which files exist before any of them is read.
        /// </summary>
        private void cmdLoadDirectory_Click(object sender, System.EventArgs e)
        {
            if (fbdChooseDirectory.ShowDialog() == DialogResult.OK)
            {
                txtImportDirectory.Text = fbdChooseDirectory.SelectedPath;
                cmdLoad.Enabled = true;
                CheckCSVFilesAvailable();
            }
            else
            {
                // On cancel the path is cleared and Load is disabled, so Load cannot run against
                // an empty path. The Present flags and the Import button keep their previous
                // state.
                txtImportDirectory.Text = "";
                cmdLoad.Enabled = false;
            }
        }

        /// <summary>
        /// Reads each present file in the same order as the imports run and stacks one status line
        /// per file in the label. Every Load method catches its own read errors and returns an
        /// error line instead, so one bad file does not stop the rest from loading.
        /// </summary>
        private void cmdLoad_Click(object sender, EventArgs e)
        {
            lblLoadText.Text = "";
            try
            {
                lblLoadText.Text += CategoriesPresent ? LoadCategories() + Environment.NewLine : "";
                lblLoadText.Text += ProductsPresent ? LoadProducts() + Environment.NewLine : "";
                lblLoadText.Text += CustomersPresent ? LoadCustomers() + Environment.NewLine : "";
                lblLoadText.Text += BookableItemsPresent ? LoadBookableItems() + Environment.NewLine : "";
                lblLoadText.Text += BookingsPresent ? LoadBookings() + Environment.NewLine : "";
                lblLoadText.Text += ProductPurchasesPresent ? LoadProductPurchases() + Environment.NewLine : "";
                lblLoadText.Text += InitialMinutesPresent ? LoadInitialMinutes() + Environment.NewLine : "";

                // Only the ready flag of the first present file decides. Example: Categories.csv
                // is present and read, and Products.csv is present but fails; the condition is
                // CategoriesReadyToImport, which is true, so Import is enabled while the product
                // error line shows. With no file present the chain falls to true, and Import is
                // enabled too.
                if (CategoriesPresent ? CategoriesReadyToImport :
                    ProductsPresent ? ProductsReadyToImport :
                    CustomersPresent ? CustomersReadyToImport :
                    BookableItemsPresent ? BookableItemsReadyToImport :
                    BookingsPresent ? BookingsReadyToImport :
                    ProductPurchasesPresent ? ProductPurchasesReadyToImport :
                    InitialMinutesPresent ? InitialMinsReadyToImport :
                    true)
                {
                    lblLoadText.ForeColor = Color.Black;
                    cmdImport.Enabled = true;
                }
                else
                {
                    // A later file's load leaves the label black; the first file's error keeps it red.
                    lblLoadText.ForeColor = Color.Red;
                }
            }
            catch (Exception ex)
            {
                // Reached only by failures outside the Load methods' own try blocks. It replaces
                // every line collected so far with the one message.
                lblLoadText.Text = "Error: " + ex.Message;
                lblLoadText.ForeColor = Color.Red;
                CSVFileHelper.AppendRecord("\\Temp\\AppTrackerImportErrors.txt", new string[] { "Errors" }, new string[] { ex.Message }, false);
            }
        }

        /// <summary>
        /// Runs each import whose file is present and loaded, in dependency order, on the UI
        /// thread.
        /// </summary>
        private void cmdImport_Click(object sender, EventArgs e)
        {
            // Import stays disabled until the next Load, so a second click, while the loops below
            // let events through or after they end, cannot insert the rows again.
            cmdImport.Enabled = false;

            // Create/delete imports file
            if (!Directory.Exists("\\Temp\\"))
                Directory.CreateDirectory("\\Temp\\");

            // The error file is cleared at the start of every import run. Anything written to it
            // during Load is gone before the import writes its first row. Like the Load and
            // import writers, these lines use "\Temp\..." relative to the current drive.
            if (File.Exists("\\Temp\\AppTrackerImportErrors.txt"))
                File.Delete("\\Temp\\AppTrackerImportErrors.txt");

            // Categories go first so ImportProduct can resolve category ref IDs through
            // _categoryRefIDstoIDs. Each later condition names the ready flags of the files its
            // rows reference: products need categories; bookings need customers, bookable items
            // and products; purchases need customers and products; initial minutes need customers.
            // The checks use ready flags, not row results, so a dependency whose rows failed still
            // lets the dependent import run. Each dependent row that names a failed ref ID then
            // becomes a row error.
            if (CategoriesReadyToImport && CategoriesPresent)
                ImportCategories();

            // Products are skipped whenever CategoriesReadyToImport is false, even if no product
            // names a category ref ID.
            if (ProductsReadyToImport && ProductsPresent && (CategoriesReadyToImport))
                ImportProducts();

            if (CustomersReadyToImport && CustomersPresent)
                ImportCustomers();

            if (BookableItemsPresent && BookableItemsReadyToImport)
                ImportBookableItems();

            // Bookings run only when all three files whose ref IDs they resolve have loaded.
            if (BookingsPresent && BookingsReadyToImport && CustomersReadyToImport && BookableItemsReadyToImport && ProductsReadyToImport)
                ImportBookings();

            if (ProductPurchasesPresent && ProductPurchasesReadyToImport && CustomersReadyToImport && ProductsReadyToImport)
                ImportProductPurchases();

            if (InitialMinutesPresent && InitialMinsReadyToImport && CustomersReadyToImport)
                ImportInitialMinutes();
        }

        #region File read
        /// <summary>
        /// Builds each path as the folder text plus "/Name.csv". File.Exists returns false for a
        /// missing file and also for a path it cannot check, so both count as absent. Only the
        /// Present flags change here; the tables and ready flags stay as the last Load left them.
        /// </summary>
        private void CheckCSVFilesAvailable()
        {
            lblLoadText.Text = "";
            if (File.Exists(txtImportDirectory.Text + "/Categories.csv"))
            {
                lblLoadText.Text += "Categories.csv Exists, ";
                CategoriesPresent = true;
            }
            else
            {
                lblLoadText.Text += "Categories.csv DOESNT Exist, ";
                CategoriesPresent = false;
            }

            if (File.Exists(txtImportDirectory.Text + "/Products.csv"))
            {
                lblLoadText.Text += "Products.csv Exists, ";
                ProductsPresent = true;
            }
            else
            {
                lblLoadText.Text += "Products.csv DOESNT Exist, ";
                ProductsPresent = false;
            }

            if (File.Exists(txtImportDirectory.Text + "/Customers.csv"))
            {
                lblLoadText.Text += "Customers.csv Exists, ";
                CustomersPresent = true;
            }
            else
            {
                lblLoadText.Text += "Customers.csv DOESNT Exist, ";
                CustomersPresent = false;
            }

            if (File.Exists(txtImportDirectory.Text + "/BookableItems.csv"))
            {
                lblLoadText.Text += "BookableItems.csv Exists, ";
                BookableItemsPresent = true;
            }
            else
            {
                lblLoadText.Text += "BookableItems.csv DOESNT Exist, ";
                BookableItemsPresent = false;
            }

            if (File.Exists(txtImportDirectory.Text + "/Bookings.csv"))
            {
                lblLoadText.Text += "Bookings.csv Exists, ";
                BookingsPresent = true;
            }
            else
            {
                lblLoadText.Text += "Bookings.csv DOESNT Exist, ";
                BookingsPresent = false;
            }

            if (File.Exists(txtImportDirectory.Text + "/ProductPurchases.csv"))
            {
                lblLoadText.Text += "ProductPurchases.csv Exists, ";
                ProductPurchasesPresent = true;
            }
            else
            {
                lblLoadText.Text += "ProductPurchases.csv DOESNT Exist, ";
                ProductPurchasesPresent = false;
            }

            if (File.Exists(txtImportDirectory.Text + "/InitialMinutes.csv"))
            {
                lblLoadText.Text += "InitialMinutes.csv Exists, ";
                InitialMinutesPresent = true;
            }
            else
            {
                lblLoadText.Text += "InitialMinutes.csv DOESNT Exist, ";
                InitialMinutesPresent = false;
            }
        }

        /// <summary>
        /// Every Load method reads through here, so a change to how files are parsed applies to all
        /// seven. The rows are then read by column position, using the constants above.
        /// </summary>
        private DataTable LoadCSVData(string Filename)
        {
            return AppTracker.Common.Helpers.CSVFileHelper.ReadCSVFile(Filename, true);
        }

        /// <summary>
        /// Reads Categories.csv into _categoriesTable. The label colour is set here and again by
        /// each later Load, and cmdLoad_Click overwrites it at the end, so the colour seen after
        /// Load comes from that final check. On failure the ready flag is cleared, which keeps
        /// categories, and the products that depend on them, out of Import.
        /// </summary>
        private string LoadCategories()
        {
            try
            {
                _categoriesTable = LoadCSVData(txtImportDirectory.Text + "/Categories.csv");
                lblLoadText.ForeColor = Color.Black;
                CategoriesReadyToImport = true;

                return "Loaded " + _categoriesTable.Rows.Count + " Categories ";
            }
            catch (Exception e)
            {
                lblLoadText.ForeColor = Color.Red;
                CategoriesReadyToImport = false;
                // Logs the read error as one record under the "Errors" header, the same form the
                // import loops use.
                CSVFileHelper.AppendRecord("\\Temp\\AppTrackerImportErrors.txt", new string[] { "Errors" }, new string[] { e.Message }, false);
                return "Error: " + e.Message;
            }
        }

        /// <summary>
        /// Same pattern as LoadCategories, for Products.csv. A failure here also blocks bookings
        /// and product purchases, whose conditions require ProductsReadyToImport.
        /// </summary>
        private string LoadProducts()
        {
            try
            {
                _productsTable = LoadCSVData(txtImportDirectory.Text + "/Products.csv");
                lblLoadText.ForeColor = Color.Black;
                ProductsReadyToImport = true;

                return "Loaded " + _productsTable.Rows.Count + " Products ";
            }
            catch (Exception e)
            {
                lblLoadText.ForeColor = Color.Red;
                ProductsReadyToImport = false;
                CSVFileHelper.AppendRecord("\\Temp\\AppTrackerImportErrors.txt", new string[] { "Errors" }, new string[] { e.Message }, false);
                return "Error: " + e.Message;
            }
        }

        /// <summary>
        /// Same pattern, for Customers.csv. Bookings, product purchases and initial minutes all
        /// require CustomersReadyToImport, so a failure here blocks all three.
        /// </summary>
        private string LoadCustomers()
        {
            try
            {
                _customersTable = LoadCSVData(txtImportDirectory.Text + "/Customers.csv");
                lblLoadText.ForeColor = Color.Black;
                CustomersReadyToImport = true;

                return "Loaded " + _customersTable.Rows.Count + " Customers.";
            }
            catch (Exception e)
            {
                lblLoadText.ForeColor = Color.Red;
                CustomersReadyToImport = false;
                CSVFileHelper.AppendRecord("\\Temp\\AppTrackerImportErrors.txt", new string[] { "Errors" }, new string[] { e.Message }, false);

                return "Error: " + e.Message;
            }
        }

        /// <summary>
        /// Same pattern, for BookableItems.csv; only bookings depend on it.
        /// </summary>
        private string LoadBookableItems()
        {
            try
            {
                _bookableItemsTable = LoadCSVData(txtImportDirectory.Text + "/BookableItems.csv");
                lblLoadText.ForeColor = Color.Black;
                BookableItemsReadyToImport = true;

                return "Loaded " + _bookableItemsTable.Rows.Count + " BookableItems.";
            }
            catch (Exception e)
            {
                lblLoadText.ForeColor = Color.Red;
                BookableItemsReadyToImport = false;
                CSVFileHelper.AppendRecord("\\Temp\\AppTrackerImportErrors.txt", new string[] { "Errors" }, new string[] { e.Message }, false);


                return "Error: " + e.Message;
            }
        }

        /// <summary>
        /// Same pattern, for Bookings.csv. The count shown is rows, which can exceed the bookings
        /// made, because rows sharing a ref ID become one booking.
        /// </summary>
        private string LoadBookings()
        {
            try
            {
                _bookingsTable = LoadCSVData(txtImportDirectory.Text + "/Bookings.csv");
                lblLoadText.ForeColor = Color.Black;
                BookingsReadyToImport = true;

                return "Loaded " + _bookingsTable.Rows.Count + " Bookings.";
            }
            catch (Exception e)
            {
                lblLoadText.ForeColor = Color.Red;
                BookingsReadyToImport = false;
                CSVFileHelper.AppendRecord("\\Temp\\AppTrackerImportErrors.txt", new string[] { "Errors" }, new string[] { e.Message }, false);


                return "Error: " + e.Message;
            }
        }

        /// <summary>
        /// Same pattern, for ProductPurchases.csv.
        /// </summary>
        private string LoadProductPurchases()
        {
            try
            {
                _productPurchasesTable = LoadCSVData(txtImportDirectory.Text + "/ProductPurchases.csv");
                lblLoadText.ForeColor = Color.Black;
                ProductPurchasesReadyToImport = true;

                return "Loaded " + _productPurchasesTable.Rows.Count + " Product Purchases.";
            }
            catch (Exception e)
            {
                lblLoadText.ForeColor = Color.Red;
                ProductPurchasesReadyToImport = false;
                CSVFileHelper.AppendRecord("\\Temp\\AppTrackerImportErrors.txt", new string[] { "Errors" }, new string[] { e.Message }, false);


                return "Error: " + e.Message;
            }
        }

        /// <summary>
        /// Same pattern, for InitialMinutes.csv. The count includes rows with blank or zero
        /// minutes, which the import later skips without error.
        /// </summary>
        private string LoadInitialMinutes()
        {
            try
            {
                _initalMinsTable = LoadCSVData(txtImportDirectory.Text + "/InitialMinutes.csv");
                lblLoadText.ForeColor = Color.Black;
                InitialMinsReadyToImport = true;

                return "Loaded " + _initalMinsTable.Rows.Count + " Initial Mins.";
            }
            catch (Exception e)
            {
                lblLoadText.ForeColor = Color.Red;
                InitialMinsReadyToImport = false;
                CSVFileHelper.AppendRecord("\\Temp\\AppTrackerImportErrors.txt", new string[] { "Errors" }, new string[] { e.Message }, false);


                return "Error: " + e.Message;
            }
        }
        #endregion

        #region MakeImportStuff
        /// <summary>
        /// Runs ImportProduct for each row in file order; a product's category ref ID is taken from
        /// the map or, when not mapped, from the fallback in ImportProduct. A row that fails is
        /// logged with its zero-based data row index, for example "2: Import product (...) Error:
        /// ..." for the third row, and the loop carries on. One message box at the end reports that
        /// errors occurred.
        /// </summary>
        private void ImportProducts()
        {
            try
            {
                int ErrorCount = 0;

                pbrImport.Minimum = 0;
                pbrImport.Maximum = _productsTable.Rows.Count;
                pbrImport.Value = 0;

                for (int i = 0; i < _productsTable.Rows.Count; i++)
                {
                    string error = ImportProduct(_productsTable.Rows[i]);

                    pbrImport.Value++;
                    lblProgress.Text = "Processed " + pbrImport.Value + " of " + pbrImport.Maximum + " Products.";

                    if (error != string.Empty)
                    {
                        ErrorCount++;
                        lblImportErrors.Text = "Errors  " + ErrorCount;
                        CSVFileHelper.AppendRecord("\\Temp\\AppTrackerImportErrors.txt", new string[] { "Errors" }, new string[] { String.Join(": ", new Object[] { i, error }) }, false);
                    }
                    // Lets the window repaint the bar and labels between rows. It also dispatches
                    // clicks, which is why Import is disabled before any loop starts.
                    Application.DoEvents();
                }

                if (ErrorCount > 0)
                    MessageBox.Show("Import errors have been written to the file: AppTrackerImportErrors.txt in a Temp folder on the root of your machine.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception e)
            {
                // Catches failures that escape the per-row call, such as a column index outside
                // the row, read before ImportProduct's try. The loop then stops, and the remaining
                // rows are not imported.
                lblLoadText.Text = "Error: " + e.Message;
                lblLoadText.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// Same loop, for categories. Categories are inserted in file order, which decides parent
        /// links: a parent row must come before its children to be linked (see ImportCategory).
        /// </summary>
        private void ImportCategories()
        {
            try
            {
                int ErrorCount = 0;

                pbrImport.Minimum = 0;
                pbrImport.Maximum = _categoriesTable.Rows.Count;
                pbrImport.Value = 0;

                for (int i = 0; i < _categoriesTable.Rows.Count; i++)
                {
                    string error = ImportCategory(_categoriesTable.Rows[i]);

                    pbrImport.Value++;
                    lblProgress.Text = "Processed " + pbrImport.Value + " of " + pbrImport.Maximum + " Categories.";

                    if (error != string.Empty)
                    {
                        ErrorCount++;
                        lblImportErrors.Text = "Errors  " + ErrorCount;
                        CSVFileHelper.AppendRecord("\\Temp\\AppTrackerImportErrors.txt", new string[] { "Errors" }, new string[] { String.Join(": ", new Object[] { i, error }) }, false);
                    }
                    Application.DoEvents();
                }

                if (ErrorCount > 0)
                    MessageBox.Show("Import errors have been written to the file: AppTrackerImportErrors.txt in a Temp folder on the root of your machine.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception e)
            {
                lblLoadText.Text = "Error: " + e.Message;
                lblLoadText.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// Same loop, for customers. Each success adds the customer's ref ID to
        /// _customerRefIDstoIDs for the three imports that follow.
        /// </summary>
        private void ImportCustomers()
        {
            try
            {
                int ErrorCount = 0;

                pbrImport.Minimum = 0;
                pbrImport.Maximum = _customersTable.Rows.Count;
                pbrImport.Value = 0;

                for (int i = 0; i < _customersTable.Rows.Count; i++)
                {
                    string error = ImportCustomer(_customersTable.Rows[i]);

                    pbrImport.Value++;
                    lblProgress.Text = "Processed " + pbrImport.Value + " of " + pbrImport.Maximum + " Customers.";

                    if (error != string.Empty)
                    {
                        ErrorCount++;
                        lblImportErrors.Text = "Errors  " + ErrorCount;
                        CSVFileHelper.AppendRecord("\\Temp\\AppTrackerImportErrors.txt", new string[] { "Errors" }, new string[] { String.Join(": ", new Object[] { i, error }) }, false);
                    }
                    Application.DoEvents();
                }

                if (ErrorCount > 0)
                    MessageBox.Show("Import errors have been written to the file: AppTrackerImportErrors.txt in a Temp folder on the root of your machine.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception e)
            {
                lblLoadText.Text = "Error: " + e.Message;
                lblLoadText.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// Same loop, for bookable items. Successes fill _bookableItemRefIDstoIDs for
        /// ImportBookings.
        /// </summary>
        private void ImportBookableItems()
        {
            try
            {
                int ErrorCount = 0;

                pbrImport.Minimum = 0;
                pbrImport.Maximum = _bookableItemsTable.Rows.Count;
                pbrImport.Value = 0;

                for (int i = 0; i < _bookableItemsTable.Rows.Count; i++)
                {
                    string error = ImportBookableItem(_bookableItemsTable.Rows[i]);

                    pbrImport.Value++;
                    lblProgress.Text = "Processed " + pbrImport.Value + " of " + pbrImport.Maximum + " BookableItems.";

                    if (error != string.Empty)
                    {
                        ErrorCount++;
                        lblImportErrors.Text = "Errors  " + ErrorCount;
                        CSVFileHelper.AppendRecord("\\Temp\\AppTrackerImportErrors.txt", new string[] { "Errors" }, new string[] { String.Join(": ", new Object[] { i, error }) }, false);
                    }
                    Application.DoEvents();
                }

                if (ErrorCount > 0)
                    MessageBox.Show("Import errors have been written to the file: AppTrackerImportErrors.txt in a Temp folder on the root of your machine.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception e)
            {
                lblLoadText.Text = "Error: " + e.Message;
                lblLoadText.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// Works in two passes. The first turns each row into an AT_Booking and groups the bookings
        /// by trimmed booking ref ID; a row whose ref lookups or parsing fail is dropped and logged
        /// with its index and booking ref ID. The second pass hands each group to ImportBooking, so
        /// a group with one bad row is still imported from its good rows.
        /// </summary>
        private void ImportBookings()
        {
            try
            {
                int ErrorCount = 0;

                pbrImport.Minimum = 0;
                pbrImport.Maximum = _bookingsTable.Rows.Count;
                pbrImport.Value = 0;
                
                // Rows sharing a booking ref ID need not be adjacent. The dictionary collects them
                // wherever they appear and keeps file order within each group.
                var groupedBookings = new Dictionary<string, List<AT_Booking>>();

                for (int i = 0; i < _bookingsTable.Rows.Count; i++)
                {
                    var bookingRow = _bookingsTable.Rows[i];
                    var bookingKey = bookingRow[BOOKING_BOOKINGREFID].ToString().Trim();

                    var booking = new AT_Booking();
                    try
                    {
                        var customerRefID = bookingRow[BOOKING_CUSTOMERREFID].ToString().Trim();
                        // Indexing the map throws KeyNotFoundException when the customer ref ID
                        // was not imported, which sends the row to the catch below. The product
                        // and bookable lookups behave the same way.
                        booking.CustomerID = _customerRefIDstoIDs[customerRefID];
                        booking.BookingType = bookingRow[BOOKING_BOOKINGTYPE].ToString().Trim();

                        var productRefID = bookingRow[BOOKING_PRODUCTREFID].ToString().Trim();
                        booking.ProductID = _productRefIDstoIDs[productRefID];

                        // int.Parse rejects a blank duration or a decimal one such as "30.5".
                        booking.Duration = int.Parse(bookingRow[BOOKING_DURATION].ToString().Trim());

                        var bookableRefID = bookingRow[BOOKING_BOOKABLEREFID].ToString().Trim();
                        booking.BookableID = _bookableItemRefIDstoIDs[bookableRefID];

                        // Convert.ToDateTime parses with the current culture's date format.
                        booking.BookingDate = Convert.ToDateTime(bookingRow[BOOKING_BOOKINGDATE].ToString().Trim());
                        booking.BookingSource = bookingRow[BOOKING_SOURCE].ToString().Trim();
                        // The paid status column is not read: every imported booking is marked not
                        // paid and confirmed.
                        booking.PaidStatus = PaymentStatus.NotPaid;
                        booking.Status = BookingStatus.Confirmed;

                        booking.SmsID = bookingRow[BOOKING_SMSID].ToString().Trim();
                        booking.EmailID = bookingRow[BOOKING_EMAILID].ToString().Trim();

                        if (!groupedBookings.ContainsKey(bookingKey))
                            groupedBookings.Add(bookingKey, new List<AT_Booking>());

                        groupedBookings[bookingKey].Add(booking);
                    }
                    catch (Exception e)
                    {
                        ErrorCount++;
                        lblImportErrors.Text = "Errors  " + ErrorCount;
                        CSVFileHelper.AppendRecord("\\Temp\\AppTrackerImportErrors.txt", new string[] { "Errors" }, new string[] { String.Join(": ", new Object[] { i, bookingKey, e.Message }) }, false);
                    }
                }
                
                // The bar advances once per group while its Maximum is the row count, so 10 rows
                // in 4 groups finish at "Processed 4 of 10 Bookings." Groups are taken in the
                // dictionary's enumeration order.
                for (int k = 0; k < groupedBookings.Keys.Count; k++)
                {
                    var bookingValue = groupedBookings.Values.ElementAt(k);

                    var error = ImportBooking(bookingValue);

                    pbrImport.Value++;
                    lblProgress.Text = "Processed " + pbrImport.Value + " of " + pbrImport.Maximum + " Bookings.";

                    if (error != string.Empty)
                    {
                        ErrorCount++;
                        lblImportErrors.Text = "Errors  " + ErrorCount;
                        // Logged without a row index, because a group spans several rows.
                        CSVFileHelper.AppendRecord("\\Temp\\AppTrackerImportErrors.txt", new string[] { "Errors" }, new string[] { error }, false);
                    }
                    Application.DoEvents();
                }

                if (ErrorCount > 0)
                    MessageBox.Show("Import errors have been written to the file: AppTrackerImportErrors.txt in a Temp folder on the root of your machine.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception e)
            {
                lblLoadText.Text = "Error: " + e.Message;
                lblLoadText.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// Same loop, for product purchases. Each row needs its customer and product ref IDs to
        /// have been imported earlier in the control's lifetime, because it indexes both maps.
        /// </summary>
        private void ImportProductPurchases()
        {
            try
            {
                int ErrorCount = 0;

                pbrImport.Minimum = 0;
                pbrImport.Maximum = _productPurchasesTable.Rows.Count;
                pbrImport.Value = 0;

                for (int i = 0; i < _productPurchasesTable.Rows.Count; i++)
                {
                    string error = ImportProductPurchase(_productPurchasesTable.Rows[i]);

                    pbrImport.Value++;
                    lblProgress.Text = "Processed " + pbrImport.Value + " of " + pbrImport.Maximum + " Product Purchases.";

                    if (error != string.Empty)
                    {
                        ErrorCount++;
                        lblImportErrors.Text = "Errors  " + ErrorCount;
                        CSVFileHelper.AppendRecord("\\Temp\\AppTrackerImportErrors.txt", new string[] { "Errors" }, new string[] { String.Join(": ", new Object[] { i, error }) }, false);
                    }
                    Application.DoEvents();
                }

                if (ErrorCount > 0)
                    MessageBox.Show("Import errors have been written to the file: AppTrackerImportErrors.txt in a Temp folder on the root of your machine.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception e)
            {
                lblLoadText.Text = "Error: " + e.Message;
                lblLoadText.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// Same loop, for initial minutes. Rows with blank or zero minutes return an empty string
        /// and count as processed, not as errors.
        /// </summary>
        private void ImportInitialMinutes()
        {
            try
            {
                int ErrorCount = 0;

                pbrImport.Minimum = 0;
                pbrImport.Maximum = _initalMinsTable.Rows.Count;
                pbrImport.Value = 0;

                for (int i = 0; i < _initalMinsTable.Rows.Count; i++)
                {
                    string error = ImportSingularInitialMinutes(_initalMinsTable.Rows[i]);

                    pbrImport.Value++;
                    lblProgress.Text = "Processed " + pbrImport.Value + " of " + pbrImport.Maximum + " Initial Minutes.";

                    if (error != string.Empty)
                    {
                        ErrorCount++;
                        lblImportErrors.Text = "Errors  " + ErrorCount;
                        CSVFileHelper.AppendRecord("\\Temp\\AppTrackerImportErrors.txt", new string[] { "Errors" }, new string[] { String.Join(": ", new Object[] { i, error }) }, false);
                    }
                    Application.DoEvents();
                }

                if (ErrorCount > 0)
                    MessageBox.Show("Import errors have been written to the file: AppTrackerImportErrors.txt in a Temp folder on the root of your machine.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception e)
            {
                lblLoadText.Text = "Error: " + e.Message;
                lblLoadText.ForeColor = Color.Red;
            }
        }
        #endregion
        #region ImportIndividualInsert
        /// <summary>
        /// Inserts one product and maps its ref ID. The category comes from _categoryRefIDstoIDs
        /// when the ref ID is mapped, and otherwise from the booking type and product type columns,
        /// as traced below. An empty string return means success; any exception inside the try
        /// becomes the returned message.
        /// </summary>
        private string ImportProduct(DataRow productRow)
        {
            var newProduct = new AT_Product();
            var productRefID = productRow[PRODUCT_PRODUCTREFID].ToString().Trim();
            try
            {
                newProduct.IsMultiSiteShared = AppTrackerConfig.Config.ApplicationSiteConfig.MultiSiteConfig.DefaultShareProduct;
                // Every product gets the supplier returned for this fixed supplier code.
                newProduct.SupplierID = AppTrackerDatabaseHelper.Instance.GetSupplierIDBySupplierCode("[Default]");

                var catRefID = productRow[PRODUCT_CATEGORYREFID].ToString().Trim();
                string categoryID = null;
                if (_categoryRefIDstoIDs.TryGetValue(catRefID, out categoryID))
                    newProduct.CategoryID = categoryID;
                else
                {
                    // Fallback order: a non-blank booking type gives the fixed category for that
                    // code, bookable when the product type is exactly "Bookable". Otherwise type
                    // "Retail" gives the category coded PROD, and "Bookable" gives BOOKPROD; for
                    // example, a blank booking type with type "Retail" gives PROD. Any other type
                    // leaves categoryID null. First throws when no category has the code, which
                    // fails the row.
                    if (!string.IsNullOrEmpty(productRow[PRODUCT_BOOKINGTYPE].ToString().Trim()))
                        categoryID = AppTrackerDatabaseHelper.Instance.GetFixedProductCategoryByCodeAndType(productRow[PRODUCT_BOOKINGTYPE].ToString().Trim(), productRow[PRODUCT_PRODUCTTYPE].ToString().Trim() == "Bookable").CategoryID;
                    else if (productRow[PRODUCT_PRODUCTTYPE].ToString().Trim() == "Retail")
                        categoryID = AppTrackerDatabaseHelper.Instance.GetProductCategories().First(x => x.CategoryCode == "PROD").CategoryID;
                    else if (productRow[PRODUCT_PRODUCTTYPE].ToString().Trim() == "Bookable")
                        categoryID = AppTrackerDatabaseHelper.Instance.GetProductCategories().First(x => x.CategoryCode == "BOOKPROD").CategoryID;

                    // Only a category that was found is cached, and not for a blank ref ID, so
                    // each product without one gets its own fallback. Otherwise the product is
                    // saved with a null category, and the next row with the same ref ID repeats
                    // the lookup.
                    if (!string.IsNullOrEmpty(categoryID) && catRefID != string.Empty)
                        _categoryRefIDstoIDs.Add(catRefID, categoryID);

                    newProduct.CategoryID = categoryID;
                }

                newProduct.Description = productRow[PRODUCT_DESCRIPTION].ToString().Trim();
                // Product type text goes through AT_Product.GetProductType. The string comparisons
                // above are case-sensitive, so "retail" there gets no fallback category.
                newProduct.ProductTypeValue = AT_Product.GetProductType(productRow[PRODUCT_PRODUCTTYPE].ToString().Trim());
                // Duration and pack quantity must be whole numbers; a blank or decimal cell throws
                // and fails the row.
                newProduct.Duration = int.Parse(productRow[PRODUCT_DURATION].ToString().Trim());
                newProduct.PackQuantity = int.Parse(productRow[PRODUCT_PACKQUANTITY].ToString().Trim());
                // Entry, updated and valid dates get the same DateTime.Now value, because the
                // chained assignment reads it once.
                newProduct.EntryDate = newProduct.UpdatedDate = newProduct.ValidDate = DateTime.Now;
                newProduct.ExpiryDate = DateTime.MaxValue; // This should never be set.
                newProduct.ExpiryPeriod = productRow[PRODUCT_EXPIRYPERIOD].ToString().Trim();
                newProduct.ItemCode = productRow[PRODUCT_ITEMCODE].ToString().Trim();
                newProduct.ItemType = Convert.ToInt32(productRow[PRODUCT_ITEMTYPE]);
                newProduct.BarCode = productRow[PRODUCT_BARCODE].ToString().Trim();
                newProduct.RetailPrice = Convert.ToDouble(productRow[PRODUCT_RETAILPRICE]);
                newProduct.TradePrice = Convert.ToDouble(productRow[PRODUCT_TRADEPRICE]);
                // The config column is deserialized as XML into ProductConfig. Its tax rate is
                // then overwritten with -1 on every product before the config is attached.
                var config = (ProductConfig)(XmlHelper.ReadXml(productRow[PRODUCT_CONFIG].ToString(), typeof(ProductConfig)));
                config.TaxRate = -1;
                newProduct.Config.AddConfig(config);
                // Convert.ToBoolean on text accepts "True" or "False" in any case, with
                // surrounding spaces ignored; "1" or "yes" throws and fails the row. The three
                // stock numbers must be whole numbers.
                var stockConfig = new ProductStockConfig()
                {
                    MonitorStock = Convert.ToBoolean(productRow[PRODUCT_MONITOR_STOCK].ToString().Trim()),
                    StockLevel = Convert.ToInt32(productRow[PRODUCT_CURRENT_STOCK]),
                    LowStockLevel = Convert.ToInt32(productRow[PRODUCT_LOW_STOCK_WARNING]),
                    DefaultRestockQuantity = Convert.ToInt32(productRow[PRODUCT_DEFAULT_RESTOCK]),
                };
                newProduct.Config.AddConfig(stockConfig);
                newProduct.Deleted = false;
                // The ref ID is mapped only after the insert returns. For a duplicate ref ID the
                // second product is still inserted, Add then throws, and the row is reported as an
                // error, while later rows resolve the ref ID to the first product.
                var productID = AppTrackerDatabaseHelper.Instance.InsertProduct(newProduct);

                _productRefIDstoIDs.Add(productRefID, productID);
            }
            catch (Exception e)
            {
                // Description is empty in this message when the row failed before it was set.
                return "Import product (" + newProduct.Description + " ) Error: " + e.Message;
            }

            return "";
        }

        /// <summary>
        /// Inserts one category unless its ref ID is already mapped. That happens for a ref ID
        /// repeated in the file, or for one mapped by an earlier run of Import, because this class
        /// never clears the map. The skip text is returned like an error, so it is counted and
        /// logged.
        /// </summary>
        private string ImportCategory(DataRow categoryRow)
        {
            // This function currently only allows adding. There is no Update functionality.

            string dbID;
            // The lookup uses the trimmed ref ID, as the map is filled with trimmed IDs below.
            if (_categoryRefIDstoIDs.TryGetValue(categoryRow[CATEGORY_CATEGORYREFID].ToString().Trim(), out dbID))
                return "Category " + categoryRow[CATEGORY_DESCRIPTION].ToString().Trim() + " already exists in the database with guid " + dbID + ". Skipping add.";

            var newCategory = new AT_ProductCategory();
            try
            {
                // The insert returns the new category's ID, and that return value, not this field,
                // is what gets mapped.
                newCategory.CategoryID = "";
                newCategory.IsMultiSiteShared = AppTrackerConfig.Config.ApplicationSiteConfig.MultiSiteConfig.DefaultShareCategory;
                newCategory.UserID = AppTrackerDatabaseHelper.Instance.GetAdminUser().UserID;
                newCategory.CategoryCode = categoryRow[CATEGORY_CATEGORYCODE].ToString().Trim();
                newCategory.Description = categoryRow[CATEGORY_DESCRIPTION].ToString().Trim();
                newCategory.Bookable = Convert.ToBoolean(categoryRow[CATEGORY_BOOKABLE].ToString().Trim());

                // The parent cell is used untrimmed, and a non-string cell such as DBNull reads as
                // null. Without a mapped parent, a blank category code takes the PROD category as
                // its parent, and any other code takes the fixed category for this row's code and
                // bookable flag. Example: row C2 names parent C1, but C1's row comes later in the
                // file; C1 is not mapped yet, so C2 gets the fixed parent, and C1 is not linked as
                // its parent afterwards.
                if (string.IsNullOrEmpty(categoryRow[CATEGORY_PARENTCATEGORY] as string) || !_categoryRefIDstoIDs.ContainsKey(categoryRow[CATEGORY_PARENTCATEGORY] as string))
                {
                    // Attempt to find parent category
                    if (string.IsNullOrEmpty(newCategory.CategoryCode))
                        newCategory.ParentCategory = AppTrackerDatabaseHelper.Instance.GetProductCategories().First(x => x.CategoryCode == "PROD").CategoryID;
                    else
                        newCategory.ParentCategory = AppTrackerDatabaseHelper.Instance.GetFixedProductCategoryByCodeAndType(newCategory.CategoryCode, newCategory.Bookable).CategoryID;
                }
                else
                    newCategory.ParentCategory = _categoryRefIDstoIDs[categoryRow[CATEGORY_PARENTCATEGORY] as string];

                newCategory.BookingType = categoryRow[CATEGORY_BOOKINGTYPE].ToString().Trim();
                // Every imported category gets the HardCoded type and matching entry and updated
                // dates.
                newCategory.CategoryType = ProductCategoryType.HardCoded;
                newCategory.EntryDate = DateTime.Now;
                newCategory.UpdatedDate = newCategory.EntryDate;
                var categoryID = AppTrackerDatabaseHelper.Instance.InsertProductCategory(newCategory);

                var newRefID = categoryRow[CATEGORY_CATEGORYREFID].ToString().Trim();
                // Because the ref ID is mapped after the insert, a later row with the same ref ID
                // is skipped at the top instead of being inserted twice.
                _categoryRefIDstoIDs.Add(newRefID, categoryID);

                // The parent ref ID is also mapped to the parent that was chosen, unless a row of
                // the file has that ref ID (that row maps it once imported). Later rows and
                // products that name it then resolve without a database lookup. An empty parent
                // column is not mapped.
                var parentRefID = categoryRow[CATEGORY_PARENTCATEGORY].ToString().Trim();
                if (parentRefID != string.Empty
                    && !_categoryRefIDstoIDs.ContainsKey(parentRefID)
                    && !_categoriesTable.Rows.Cast<DataRow>().Any(row => row[CATEGORY_CATEGORYREFID].ToString().Trim() == parentRefID))
                    _categoryRefIDstoIDs.Add(parentRefID, newCategory.ParentCategory);
            }
            catch (Exception e)
            {
                return "Import category (" + newCategory.Description + " ) Error: " + e.Message;
            }
            return "";
        }

        /// <summary>
        /// Inserts one customer and maps its ref ID for bookings, purchases and initial minutes.
        /// The ref ID is read before the try, so the error message can name it even when the row
        /// fails early.
        /// </summary>
        private string ImportCustomer(DataRow customerRow)
        {
            AT_Customer newCustomer = new AT_Customer();
            var customerRefID = customerRow[CUSTOMER_REFID].ToString().Trim();
            try
            {
                // Sharing
                newCustomer.IsMultiSiteShared = AppTrackerConfig.Config.ApplicationSiteConfig.MultiSiteConfig.DefaultShareCustomer;

                newCustomer.Surname = customerRow[CUSTOMER_LASTNAME].ToString().Trim();
                newCustomer.Forename = customerRow[CUSTOMER_FIRSTNAME].ToString().Trim();
                newCustomer.Barcode = customerRow[CUSTOMER_BARCODE].ToString().Trim();
                newCustomer.Address = customerRow[CUSTOMER_ADDRESS].ToString().Trim();
                newCustomer.Postcode = customerRow[CUSTOMER_POSTCODE].ToString().Trim();
                newCustomer.CountryCode = customerRow[CUSTOMER_COUNTRYCODE].ToString().Trim();
                newCustomer.Gender = customerRow[CUSTOMER_GENDER].ToString().Trim();

                // A blank date of birth gets DEFAULT_DOB. Otherwise DateTime.Parse uses the
                // current culture, so "03/04/1990" is 4 March under a month-first format and 3
                // April under a day-first one, and unparsable text fails the row.
                if (customerRow[CUSTOMER_DOB].ToString().Trim() != string.Empty)
                    newCustomer.DateOfBirth = DateTime.Parse(customerRow[CUSTOMER_DOB].ToString().Trim());
                else
                    newCustomer.DateOfBirth = DEFAULT_DOB;

                // Gender is set twice; this second assignment decides, storing DEFAULT_GENDER for
                // a blank cell.
                if (customerRow[CUSTOMER_GENDER].ToString().Trim() != string.Empty)
                    newCustomer.Gender = customerRow[CUSTOMER_GENDER].ToString().Trim();
                else
                    newCustomer.Gender = DEFAULT_GENDER;

                newCustomer.Password = customerRow[CUSTOMER_PASSWORD].ToString().Trim();
                newCustomer.Notes = customerRow[CUSTOMER_NOTES].ToString().Trim();

                CustomerSkinType skinType;
                // A blank or unrecognised skin type falls back to I. Enum.TryParse matches member
                // names case-sensitively and also accepts numeric text, so a digit string is
                // stored as that number even when no member has it.
                if (!Enum.TryParse<CustomerSkinType>(customerRow[CUSTOMER_SKINTYPE].ToString().Trim(), out skinType))
                    skinType = CustomerSkinType.I;

                newCustomer.Config.AddConfig(new CustomerTanningConfig
                {
                    SkinType = skinType
                });

                newCustomer.HomeTel = customerRow[CUSTOMER_HOMETEL].ToString().Trim();
                newCustomer.WorkTel = customerRow[CUSTOMER_WORKTEL].ToString().Trim();
                newCustomer.MobileTel = customerRow[CUSTOMER_MOBILETEL].ToString().Trim();
                newCustomer.EmailAddress = customerRow[CUSTOMER_EMAIL].ToString().Trim();
                // The three flags go through Convert.ToBoolean, so only "True" or "False" text
                // passes; a blank cell fails the whole customer.
                newCustomer.AllowEmailContact = Convert.ToBoolean(customerRow[CUSTOMER_ALLOW_EMAIL_CONTACT].ToString().Trim());
                newCustomer.AllowSMSContact = Convert.ToBoolean(customerRow[CUSTOMER_ALLOW_SMS_CONTACT].ToString().Trim());
                newCustomer.AgreementSigned = Convert.ToBoolean(customerRow[CUSTOMER_AGREEMENT_SIGNED].ToString().Trim());
                // Each imported customer is tied to the active site, and the text of that site ID
                // is also stored as the source reference.
                newCustomer.DefaultSiteID = AppTrackerDatabaseHelper.Instance.IDConfig.ActiveSiteID;
                newCustomer.CustomerSource = CustomerSource.Import;
                newCustomer.CustomerSourceReference = AppTrackerDatabaseHelper.Instance.IDConfig.ActiveSiteID.ToString();


                newCustomer.Deleted = false;
                // Mapped only after a successful insert. A duplicate ref ID still inserts the
                // second customer, then Add throws and the row is reported as an error.
                var customerID = AppTrackerDatabaseHelper.Instance.InsertCustomer(newCustomer);

                _customerRefIDstoIDs.Add(customerRefID, customerID);
            }
            catch (Exception e)
            {
                return "Import Customer " + newCustomer.Forename + " " + newCustomer.Surname + " (" + customerRefID + " ) Error: " + e.Message;
            }

            return "";
        }

        /// <summary>
        /// Inserts one bookable item, with its config converted from the exported XML shape (the
        /// nested classes at the end) into the Common config types.
        /// </summary>
        private string ImportBookableItem(DataRow bookableItemRow)
        {
            AT_BookableItem newBookableItem = new AT_BookableItem();
            var bookableItemRefID = bookableItemRow[BOOKABLEITEM_BOOKABLEREFID].ToString().Trim();

            try
            {
                newBookableItem.BookingType = bookableItemRow[BOOKABLEITEM_BOOKINGTYPE].ToString().Trim();
                // Item type must be whole-number text.
                newBookableItem.ItemType = int.Parse(bookableItemRow[BOOKABLEITEM_ITEMTYPE].ToString());
                newBookableItem.Description = bookableItemRow[BOOKABLEITEM_DESCRIPTION].ToString().Trim();
                newBookableItem.UserID = AppTrackerDatabaseHelper.Instance.GetAdminUser().UserID;
                newBookableItem.Deleted = false;

                // Doubled quotes in the cell are collapsed to one before the XML is read. Inside
                // this class the bare name BookableItemConfig resolves to the nested class at the
                // end, which is why the next line spells out the Common type in full.
                var exportedConfig = (BookableItemConfig)XmlHelper.ReadXml(bookableItemRow[BOOKABLEITEM_CONFIG].ToString().Trim().Replace("\"\"", "\""), typeof(BookableItemConfig));
                AppTracker.Common.DataTypes.BookableItemConfig newConfig = new AppTracker.Common.DataTypes.BookableItemConfig();
                newConfig.HolidayConfig = new List<AppTracker.Common.DataTypes.HolidayItem>();
                // Only holidays and notes carry over into the new config. Each holiday is copied
                // field by field into the Common HolidayItem type.
                foreach (var item in exportedConfig.HolidayConfig)
                {
                    newConfig.HolidayConfig.Add(new AppTracker.Common.DataTypes.HolidayItem
                    {
                        Description = item.Description,
                        EndDate = item.EndDate,
                        StartDate = item.StartDate
                    });
                }
                newConfig.Notes = exportedConfig.Notes;

                    
                newBookableItem.Config.AddConfig(newConfig);

                // Only booking type "TN" gets a timer config. The exported tube fields map to the
                // service fields: LastRetube to LastService, NewTubeWarningLimit to
                // NewServiceWarningLimit and TubeLifespan to ServiceLifespan. Elements missing
                // from the XML leave the zeros and the empty timer ID set by the nested classes.
                if (bookableItemRow[BOOKABLEITEM_BOOKINGTYPE].ToString().Trim() == "TN")
                {
                    var newTanTrackConfig = new BookableItemTimerConfig();
                    newTanTrackConfig.Counter = exportedConfig.TanTrackingConfig.Counter;
                    newTanTrackConfig.LastService = exportedConfig.TanTrackingConfig.LastRetube;
                    newTanTrackConfig.NewServiceWarningLimit = exportedConfig.TanTrackingConfig.NewTubeWarningLimit;
                    newTanTrackConfig.ServiceLifespan = exportedConfig.TanTrackingConfig.TubeLifespan;
                    newTanTrackConfig.TimerId = exportedConfig.TimerConfig.TimerId;


                    newBookableItem.Config.AddConfig(newTanTrackConfig);
                }

                var bookableItemID = AppTrackerDatabaseHelper.Instance.InsertBookableItem(newBookableItem);
                // Mapped after the insert, with the same duplicate ref ID behaviour as products
                // and customers.
                _bookableItemRefIDstoIDs.Add(bookableItemRefID, bookableItemID);
            }
            catch (Exception e)
            {
                return "Import Bookable Item " + newBookableItem.Description + " (" + bookableItemRefID + " ) Error: " + e.Message;
            }

            return "";
        }

        /// <summary>
        /// Makes one booking from a group of rows that share a booking ref ID. Each row adds a
        /// service transaction of quantity one, applied to the account. Only the first row's
        /// AT_Booking and its customer are passed on, so the other rows' dates, durations and
        /// customers are not used. The list is never empty, because ImportBookings creates a group
        /// only when adding a booking to it.
        /// </summary>
        private string ImportBooking(List<AT_Booking> bookings)
        {
            try
            {
                var serviceTransactions = new List<AT_BookingServiceTransaction>();
                foreach (var booking in bookings)
                {
                    var trans = new AT_BookingServiceTransaction();
                    trans.CustomerID = booking.CustomerID;
                    trans.ProductID = booking.ProductID;
                    trans.BookableID = booking.BookableID;
                    trans.QuantityUsed = 1;
                    trans.QuantityPurchased = 1;
                    trans.BookingType = booking.BookingType;
                    trans.TransStatus = BookingServiceTransStatus.ApplyToAccount;

                    serviceTransactions.Add(trans);
                    trans.IsMultiSiteShared = false;
                }

                // The customer is fetched from the database by the first booking's ID, and the
                // admin user is passed for the booking.
                AppTrackerBookingHelper.MakeNewBooking(bookings[0], AppTrackerDatabaseHelper.Instance.GetCustomer(bookings[0].CustomerID), serviceTransactions, AppTrackerDatabaseHelper.Instance.GetAdminUser());
            }
            catch (Exception e)
            {
                return "Import Booking " + bookings + " Error: " + e.Message;
            }

            return "";
        }

        /// <summary>
        /// Records a prepaid pack a customer already holds: a zero-value transaction with Remaining
        /// status, then a service transaction linked to it. Both ref IDs must be mapped, or the
        /// indexer throws and the row fails.
        /// </summary>
        private string ImportProductPurchase(DataRow productPurchaseRow)
        {
            AT_Transaction transaction = new AT_Transaction();
            try
            {
                transaction.CustomerID = _customerRefIDstoIDs[productPurchaseRow[PRODUCTPURCHASE_CUSTOMERREFID].ToString().Trim()];
                transaction.ProductID = _productRefIDstoIDs[productPurchaseRow[PRODUCTPURCHASE_PRODUCTREFID].ToString().Trim()];

                var prod = AppTrackerDatabaseHelper.Instance.GetProduct(transaction.ProductID);

                transaction.Description = "INITIAL IMPORT - " + prod.Description;
                transaction.Status = TransactionStatus.Remaining;
                transaction.TransType = TransactionType.IncomeStandard;
                transaction.ProductTotal = 0;
                transaction.DiscountAmount = 0;
                transaction.PurchaseTotal = 0;
                transaction.NetAmount = 0;
                transaction.TaxAmount = 0;
                transaction.TaxRate = 0;
                // The expiry cell is parsed here and again for the service transaction, each time
                // with the current culture.
                transaction.ExpiryDate = Convert.ToDateTime(productPurchaseRow[PRODUCTPURCHASE_EXPIRYDATE].ToString());

                // The two inserts are separate. If building or inserting the service transaction
                // fails, the first transaction stays in the database and the row is still reported
                // as an error.
                var transID = AppTrackerDatabaseHelper.Instance.InsertTransaction(transaction);

                var serviceTrans = new AT_BookingServiceTransaction();
                serviceTrans.CustomerID = transaction.CustomerID;
                serviceTrans.ProductID = transaction.ProductID;
                serviceTrans.ProductTransactionID = transID;
                serviceTrans.BookingType = productPurchaseRow[PRODUCTPURCHASE_BOOKINGTYPE].ToString().Trim();
                serviceTrans.ItemType = prod.ItemType;
                serviceTrans.TransType = 'C';
                serviceTrans.TransStatus = BookingServiceTransStatus.New;
                serviceTrans.Description = prod.Description;
                serviceTrans.QuantityPurchased = prod.PackQuantity;
                // Quantity used is the pack size minus what the file says remains: a pack of 10
                // with 3 remaining gives 10 purchased and 7 used. A remaining value above the pack
                // size gives a negative used count.
                serviceTrans.QuantityUsed = prod.PackQuantity - int.Parse(productPurchaseRow[PRODUCTPURCHASE_QUANTITYREMAINING].ToString());
                serviceTrans.ExpiryDate = Convert.ToDateTime(productPurchaseRow[PRODUCTPURCHASE_EXPIRYDATE].ToString());

                // Shared across sites only when the config allows shared service minutes and the
                // product itself is shared.
                serviceTrans.IsMultiSiteShared = AppTrackerConfig.Config.ApplicationSiteConfig.MultiSiteConfig.DefaultShareServiceMinutes && prod.IsMultiSiteShared;

                AppTrackerDatabaseHelper.Instance.InsertBookingServiceTransaction(serviceTrans);

            }
            catch (Exception e)
            {
                return "Import Product Purchase Error: " + e.Message;
            }

            return "";
        }

        /// <summary>
        /// Gives a customer opening minutes by buying the product found by item code, with no
        /// payment. A blank value, or one that parses to exactly 0, returns an empty string, which
        /// counts as success with nothing written.
        /// </summary>
        private string ImportSingularInitialMinutes(DataRow initialMinutesRow)
        {
            try
            {
                var val = initialMinutesRow[INITIALMINS_INITIALMINSVALUE].ToString().Trim();
                if (val == "")
                    return "";
                else if (double.Parse(val) == 0)
                    return "";

                var itemCode = initialMinutesRow[INITIALMINS_ITEMTYPE].ToString().Trim();
                // The product is looked up in the database by item code, not through
                // _productRefIDstoIDs, so it may be any product already in the database.
                var productID = AppTrackerDatabaseHelper.Instance.GetProductIDByItemCode(itemCode);

                if (productID == null)
                    return "Import Initial Minutes Error: Product with code " + itemCode + " doesnt exist. ";


                var product = AppTrackerDatabaseHelper.Instance.GetProduct(productID);
                // The customer ref ID must have been mapped by ImportCustomers; otherwise the
                // indexer throws and the row fails.
                var customer = AppTrackerDatabaseHelper.Instance.GetCustomer(_customerRefIDstoIDs[initialMinutesRow[INITIALMINS_CUSTOMERREFID].ToString().Trim()]);
                // Fractional minutes are rounded to the nearest whole number, with ties going to
                // the even number: "12.5" gives 12 and "13.5" gives 14. Negative values are not
                // skipped.
                var minutes = Convert.ToInt32(double.Parse(val));

                var trans = new AT_Transaction();
                trans.CustomerID = customer.CustomerID;
                // Expiry comes from the product's expiry period. Both totals are the product's
                // retail price, whatever the quantity.
                trans.ExpiryDate = AppTrackerPurchaseHelper.GetExpiryDate(product.ExpiryPeriod);
                trans.ProductID = product.ProductID;
                trans.ProductTotal = product.RetailPrice;
                trans.PurchaseTotal = product.RetailPrice;
                trans.DiscountAmount = 0;
                trans.Quantity = minutes;
                trans.Description = product.Description + " x" + minutes;
                trans.Status = TransactionStatus.Remaining;

                AppTrackerPurchaseHelper.PurchaseProducts(new List<AT_Transaction>() { trans }, null, TransactionStatus.Remaining, customer, PaymentType.None);

            }
            catch (Exception e)
            {
                return "Import Initial Minutes Error: " + e.Message;
            }

            return "";
        }
        #endregion
        /// <summary>
        /// XML shape of the bookable item config column, read only by ImportBookableItem. The
        /// constructor pre-fills the tan tracking, timer and holiday members, so elements absent
        /// from the XML still leave non-null objects to copy from.
        /// </summary>
        public class BookableItemConfig
        {
            public TanTrackingConfig TanTrackingConfig;
            public TimerConfig TimerConfig;

            [XmlArray("AvailabilityConfig")]
            [XmlArrayItem("Timeslot", typeof(string))]
            public List<string> AvailabilityConfig;

            /// <summary>
            /// Holidays use the nested HolidayItem, not the Common type of the same name, and
            /// ImportBookableItem converts each one.
            /// </summary>
            [XmlArray("HolidayConfig")]
            [XmlArrayItem("Holiday", typeof(ctrImport.HolidayItem))]
            public List<HolidayItem> HolidayConfig;

            public string Notes;

            public BookableItemConfig()
            {
                TanTrackingConfig = new TanTrackingConfig();
                TimerConfig = new TimerConfig();
                HolidayConfig = new List<HolidayItem>();
            }
        }

        /// <summary>
        /// Exported tube tracking values, mapped to the service fields of BookableItemTimerConfig
        /// for TN items.
        /// </summary>
        public class TanTrackingConfig
        {
            public double Counter;
            public double TubeLifespan;
            public double LastRetube;
            public double NewTubeWarningLimit;
        }

        public class TimerConfig
        {
            public string TimerId = "";
        }

        /// <summary>
        /// Holiday entry as the XML holds it. XmlSerializer fills its public read-write properties,
        /// and ImportBookableItem copies each entry into the Common HolidayItem.
        /// </summary>
        public class HolidayItem
        {
            private DateTime startDate;
            private DateTime endDate;
            private string description;

            public DateTime StartDate
            {
                get { return startDate; }
                set { startDate = value; }
            }

            public DateTime EndDate
            {
                get { return endDate; }
                set { endDate = value; }
            }   

            public string Description
            {
                get { return description; }
                set { description = value; }
            }
        }

    }
}
