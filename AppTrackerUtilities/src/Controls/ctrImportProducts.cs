/*
 * Imports product categories and products from two CSV files into the database, through a user
 * control. The user picks both files with the "..." buttons, which enables Load. Load reads each
 * file into a DataTable and enables Import only if both reads succeed. Import inserts every
 * category row first, recording each CSV category ref against its new database ID in a dictionary,
 * and then inserts every product row, whose category column is resolved through that dictionary.
 * Each row that fails returns an error text, which is counted, shown and appended to an error
 * file. The failure does not stop the loop.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Ixvivik.IxvivikCommon;
using AppTracker.Common;
using AppTracker.Common.Config;
using AppTracker.Common.DataTypes;
using AppTracker.Common.Helpers;

namespace AppTrackerUtilities.Controls
{
    public class ctrImportProducts : UserControl
    {
        private GroupBox groupBox1;
        private Label label1;
        private TextBox txtImportCategoriesFile;
        private Button cmdLoad;
        private Label lblLoadText;
        private OpenFileDialog ofdImport;
        private System.ComponentModel.Container components = null;
        private GroupBox groupBox2;
        private Button cmdLoadCategoriesFile;
        private Button cmdImport;
        private ProgressBar pbrImportCategories;
        private Label lblCategoriesProgress;
        private Label lblCategoriesImportErrors;
        private Label label2;
        private TextBox txtImportProductsFile;
        private Button cmdLoadProductsFile;
        private Label lblProductImportErrors;
        private Label lblProductsProgress;
        private ProgressBar pbrImportProducts;
        private Label label4;
        private Label label3;

        private DateTime DEFAULT_DOB = new DateTime(1980, 1, 1);
        
        
        /// <summary>
        /// Zero-based column positions in the categories CSV. ImportCategory reads every cell by
        /// these indexes, so the header names in the file play no part in the lookup.
        /// </summary>
        public static int CATEGORY_CATEGORYREFID = 0;
        public static int CATEGORY_CATEGORYCODE = 1;
        public static int CATEGORY_DESCRIPTION = 2;
        public static int CATEGORY_BOOKABLE = 3;
        public static int CATEGORY_PARENTCATEGORY = 4;
        public static int CATEGORY_BOOKINGTYPE = 5;
        public static int CATEGORY_CONFIG = 6;

        /// <summary>
        /// Zero-based column positions in the products CSV, read by ImportProduct. The cell at
        /// PRODUCT_CONFIG holds XML that is deserialised into a ProductConfig.
        /// </summary>
        public static int PRODUCT_PRODUCTREFID = 0;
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

        private const string DEFAULT_COUNTRYCODE = ""; 
        private const string DEFAULT_GENDER = "";
        private const int DEFAULT_SKINTYPE = 0;
        
        /// <summary>
        /// The two ReadyToLoad flags are set by the file pickers and gate the Load button. The two
        /// ReadyToImport flags are set by LoadCategories and LoadProducts and gate the Import
        /// button.
        /// </summary>
        private bool CategoriesReadyToLoad = false;
        private bool ProductsReadyToLoad = false;
        private bool CategoriesReadyToImport = false;
        private bool ProductsReadyToImport = false;

        /// <summary>
        /// The loaded categories table is also scanned by ImportCategory, to decide whether a
        /// parent ref is itself a row of the file.
        /// </summary>
        private DataTable _categoriesTable = null;
        /// <summary>
        /// Maps a trimmed CSV category ref to a database category ID. It is filled by
        /// ImportCategory from each row's own ref and from unmapped parent refs, and it is read by
        /// ImportProduct. It lives as long as the control.
        /// </summary>
        private Dictionary<string, string> _categoryRefIDstoIDs = new Dictionary<string, string>();
        private DataTable _productsTable = null;

        public ctrImportProducts()
        {
            InitializeComponent();

            // In the designer only the designer-built controls are created, and Init is skipped.
            if (AppTrackerUtilitiesMain.DesignMode())
                return;

            Init();
        }

        protected void Init()
        {
        }


        /// <summary>
        /// Releases the designer component container when disposing, then defers to the base
        /// control.
        /// </summary>
        protected override void Dispose(bool disposing) {
        
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cmdLoadProductsFile = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.txtImportProductsFile = new System.Windows.Forms.TextBox();
            this.lblLoadText = new System.Windows.Forms.Label();
            this.cmdLoad = new System.Windows.Forms.Button();
            this.cmdLoadCategoriesFile = new System.Windows.Forms.Button();
            this.txtImportCategoriesFile = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.ofdImport = new System.Windows.Forms.OpenFileDialog();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lblCategoriesImportErrors = new System.Windows.Forms.Label();
            this.lblCategoriesProgress = new System.Windows.Forms.Label();
            this.cmdImport = new System.Windows.Forms.Button();
            this.pbrImportCategories = new System.Windows.Forms.ProgressBar();
            this.pbrImportProducts = new System.Windows.Forms.ProgressBar();
            this.lblProductsProgress = new System.Windows.Forms.Label();
            this.lblProductImportErrors = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(6, 24);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(76, 16);
            this.label3.TabIndex = 16;
            this.label3.Text = "Categories";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(6, 67);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(76, 16);
            this.label4.TabIndex = 17;
            this.label4.Text = "Products";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cmdLoadProductsFile);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.txtImportProductsFile);
            this.groupBox1.Controls.Add(this.lblLoadText);
            this.groupBox1.Controls.Add(this.cmdLoad);
            this.groupBox1.Controls.Add(this.cmdLoadCategoriesFile);
            this.groupBox1.Controls.Add(this.txtImportCategoriesFile);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(736, 143);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Import Details";
            // 
            // cmdLoadProductsFile
            // 
            this.cmdLoadProductsFile.Location = new System.Drawing.Point(558, 47);
            this.cmdLoadProductsFile.Name = "cmdLoadProductsFile";
            this.cmdLoadProductsFile.Size = new System.Drawing.Size(24, 20);
            this.cmdLoadProductsFile.TabIndex = 13;
            this.cmdLoadProductsFile.Text = "...";
            this.cmdLoadProductsFile.Click += new System.EventHandler(this.cmdLoadProductsFile_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 47);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(158, 15);
            this.label2.TabIndex = 12;
            this.label2.Text = "Import Products File";
            // 
            // txtImportProductsFile
            // 
            this.txtImportProductsFile.Location = new System.Drawing.Point(172, 47);
            this.txtImportProductsFile.Name = "txtImportProductsFile";
            this.txtImportProductsFile.ReadOnly = true;
            this.txtImportProductsFile.Size = new System.Drawing.Size(380, 20);
            this.txtImportProductsFile.TabIndex = 11;
            // 
            // lblLoadText
            // 
            this.lblLoadText.Location = new System.Drawing.Point(11, 79);
            this.lblLoadText.Name = "lblLoadText";
            this.lblLoadText.Size = new System.Drawing.Size(386, 52);
            this.lblLoadText.TabIndex = 10;
            this.lblLoadText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cmdLoad
            // 
            this.cmdLoad.Enabled = false;
            this.cmdLoad.Location = new System.Drawing.Point(421, 108);
            this.cmdLoad.Name = "cmdLoad";
            this.cmdLoad.Size = new System.Drawing.Size(75, 23);
            this.cmdLoad.TabIndex = 9;
            this.cmdLoad.Text = "&Load";
            this.cmdLoad.Click += new System.EventHandler(this.cmdLoad_Click);
            // 
            // cmdLoadCategoriesFile
            // 
            this.cmdLoadCategoriesFile.Location = new System.Drawing.Point(558, 24);
            this.cmdLoadCategoriesFile.Name = "cmdLoadCategoriesFile";
            this.cmdLoadCategoriesFile.Size = new System.Drawing.Size(24, 20);
            this.cmdLoadCategoriesFile.TabIndex = 2;
            this.cmdLoadCategoriesFile.Text = "...";
            this.cmdLoadCategoriesFile.Click += new System.EventHandler(this.cmdLoadCategoriesFile_Click);
            // 
            // txtImportCategoriesFile
            // 
            this.txtImportCategoriesFile.Location = new System.Drawing.Point(172, 21);
            this.txtImportCategoriesFile.Name = "txtImportCategoriesFile";
            this.txtImportCategoriesFile.ReadOnly = true;
            this.txtImportCategoriesFile.Size = new System.Drawing.Size(380, 20);
            this.txtImportCategoriesFile.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(158, 15);
            this.label1.TabIndex = 0;
            this.label1.Text = "Import Product Categories File";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.lblProductImportErrors);
            this.groupBox2.Controls.Add(this.lblProductsProgress);
            this.groupBox2.Controls.Add(this.pbrImportProducts);
            this.groupBox2.Controls.Add(this.lblCategoriesImportErrors);
            this.groupBox2.Controls.Add(this.lblCategoriesProgress);
            this.groupBox2.Controls.Add(this.cmdImport);
            this.groupBox2.Controls.Add(this.pbrImportCategories);
            this.groupBox2.Location = new System.Drawing.Point(8, 157);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(736, 133);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Progress";
            // 
            // lblCategoriesImportErrors
            // 
            this.lblCategoriesImportErrors.ForeColor = System.Drawing.Color.Red;
            this.lblCategoriesImportErrors.Location = new System.Drawing.Point(376, 48);
            this.lblCategoriesImportErrors.Name = "lblCategoriesImportErrors";
            this.lblCategoriesImportErrors.Size = new System.Drawing.Size(264, 16);
            this.lblCategoriesImportErrors.TabIndex = 12;
            this.lblCategoriesImportErrors.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblCategoriesProgress
            // 
            this.lblCategoriesProgress.Location = new System.Drawing.Point(88, 48);
            this.lblCategoriesProgress.Name = "lblCategoriesProgress";
            this.lblCategoriesProgress.Size = new System.Drawing.Size(264, 16);
            this.lblCategoriesProgress.TabIndex = 11;
            this.lblCategoriesProgress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cmdImport
            // 
            this.cmdImport.Enabled = false;
            this.cmdImport.Location = new System.Drawing.Point(655, 104);
            this.cmdImport.Name = "cmdImport";
            this.cmdImport.Size = new System.Drawing.Size(75, 23);
            this.cmdImport.TabIndex = 10;
            this.cmdImport.Text = "&Import";
            this.cmdImport.Click += new System.EventHandler(this.cmdImport_Click);
            // 
            // pbrImportCategories
            // 
            this.pbrImportCategories.Location = new System.Drawing.Point(88, 24);
            this.pbrImportCategories.Name = "pbrImportCategories";
            this.pbrImportCategories.Size = new System.Drawing.Size(568, 16);
            this.pbrImportCategories.TabIndex = 0;
            // 
            // pbrImportProducts
            // 
            this.pbrImportProducts.Location = new System.Drawing.Point(88, 67);
            this.pbrImportProducts.Name = "pbrImportProducts";
            this.pbrImportProducts.Size = new System.Drawing.Size(568, 16);
            this.pbrImportProducts.TabIndex = 13;
            // 
            // lblProductsProgress
            // 
            this.lblProductsProgress.Location = new System.Drawing.Point(88, 91);
            this.lblProductsProgress.Name = "lblProductsProgress";
            this.lblProductsProgress.Size = new System.Drawing.Size(264, 16);
            this.lblProductsProgress.TabIndex = 14;
            this.lblProductsProgress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblProductImportErrors
            // 
            this.lblProductImportErrors.ForeColor = System.Drawing.Color.Red;
            this.lblProductImportErrors.Location = new System.Drawing.Point(385, 94);
            this.lblProductImportErrors.Name = "lblProductImportErrors";
            this.lblProductImportErrors.Size = new System.Drawing.Size(264, 16);
            this.lblProductImportErrors.TabIndex = 15;
            this.lblProductImportErrors.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ctrImportProducts
            // 
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "ctrImportProducts";
            this.Size = new System.Drawing.Size(760, 290);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        
        
        /// <summary>
        /// Both pickers share one OpenFileDialog, so the CSV filter is set again on each click.
        /// Cancelling clears this path and disables Load, even if the categories file is still
        /// chosen. It leaves the Import button as it was.
        /// </summary>
        private void cmdLoadProductsFile_Click(object sender, EventArgs e)
        {
            ofdImport.Filter = "CSV File|*.csv";
            ofdImport.FilterIndex = -1;
            if (ofdImport.ShowDialog() == DialogResult.OK)
            {
                txtImportProductsFile.Text = ofdImport.FileName;
                ProductsReadyToLoad = true;
                if (CategoriesReadyToLoad && ProductsReadyToLoad)
                {
                    cmdLoad.Enabled = true;
                }
            }
            else
            {
                txtImportProductsFile.Text = "";
                ProductsReadyToLoad = false;
                cmdLoad.Enabled = false;
            }
        }

        /// <summary>
        /// Mirrors the products picker for the categories file. Load is enabled only once both
        /// flags are true, whichever file is picked last.
        /// </summary>
        private void cmdLoadCategoriesFile_Click(object sender, EventArgs e)
        {
            ofdImport.Filter = "CSV File|*.csv";
            ofdImport.FilterIndex = -1;
            if (ofdImport.ShowDialog() == DialogResult.OK)
            {
                txtImportCategoriesFile.Text = ofdImport.FileName;
                CategoriesReadyToLoad = true;
                if (CategoriesReadyToLoad && ProductsReadyToLoad)
                {
                    cmdLoad.Enabled = true;
                }
            }
            else
            {
                txtImportCategoriesFile.Text = "";
                CategoriesReadyToLoad = false;
                cmdLoad.Enabled = false;
            }
        }

        /// <summary>
        /// Categories are loaded before products, and both loads always run. Each load returns one
        /// line of status text, and the two lines are joined in the status label.
        /// </summary>
        private void cmdLoad_Click(object sender, EventArgs e)
        {
            lblLoadText.Text = LoadCategories() + Environment.NewLine + LoadProducts();
            // Import is enabled only once both tables have loaded, and disabled again after a
            // failed load, so an earlier table is not imported.
            cmdImport.Enabled = CategoriesReadyToImport && ProductsReadyToImport;
        }

        /// <summary>
        /// ImportCategories and ImportProducts each catch their own exceptions. So products are
        /// still imported after a category failure, and Import is re-enabled at the end.
        /// </summary>
        private void cmdImport_Click(object sender, EventArgs e)
        {
            // Categories must go first: ImportProduct resolves category refs only through the map
            // that ImportCategory fills. Import is disabled while they run.
            cmdImport.Enabled = false;
            ImportCategories();
            ImportProducts();                   
            cmdImport.Enabled = true;
        }

        /// <summary>
        /// The progress bar runs from 0 to the row count and advances once per row. For example,
        /// with 3 rows where the second fails, the labels end at "Processed 3 of 3" and "Errors
        /// 1", one record is appended, and a single message box is shown. ImportProduct traps its
        /// own row failures. An exception raised here outside it, such as from appending to the
        /// error file, ends the loop and is shown in the load label.
        /// </summary>
        private void ImportProducts()
        {            
            try
            {
                int errors = 0;
                pbrImportProducts.Minimum = 0;
                pbrImportProducts.Maximum = _productsTable.Rows.Count;
                pbrImportProducts.Value = 0;

                foreach (DataRow row in _productsTable.Rows)
                {
                    string error = ImportProduct(row);

                    pbrImportProducts.Value++;

                    lblProductsProgress.Text = "Processed " + pbrImportProducts.Value + " of " + pbrImportProducts.Maximum;
                    if (error != string.Empty)
                    {
                        errors++;
                        lblProductImportErrors.Text = "Errors  " + errors;

                        // The path begins with a backslash, so Windows resolves it against the
                        // root of the current drive. Each error becomes one record under an
                        // "Errors" header.
                        CSVFileHelper.AppendRecord(@"\Temp\AppTrackerImportErrors.txt", new string[] { "Errors" }, new string[] { error }, false);
                    }

                    // Imports run on the UI thread. DoEvents lets the progress bar and labels
                    // repaint between rows, but it also lets the other buttons be clicked while
                    // an import is running.
                    Application.DoEvents();
                }
                if (errors > 0)
                {
                    MessageBox.Show("Import errors have been written to the file: AppTrackerImportErrors.txt on the root of your machine.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
            catch (Exception ex)
            {
                lblLoadText.Text = "Error: " + ex.Message;
                lblLoadText.ForeColor = System.Drawing.Color.Red;
            }
        }

        /// <summary>
        /// Follows the same per-row pattern as ImportProducts. Rows skipped because their ref is
        /// already mapped also come back as error text, so they are counted and written to the
        /// error file.
        /// </summary>
        private void ImportCategories()
        {
            try
            {
                int errors = 0;
                pbrImportCategories.Minimum = 0;
                pbrImportCategories.Maximum = _categoriesTable.Rows.Count;
                pbrImportCategories.Value = 0;

                foreach (DataRow row in _categoriesTable.Rows)
                {
                    string error = ImportCategory(row);

                    pbrImportCategories.Value++;

                    lblCategoriesProgress.Text = "Processed " + pbrImportCategories.Value + " of " + pbrImportCategories.Maximum;
                    if (error != string.Empty)
                    {
                        errors++;
                        lblCategoriesImportErrors.Text = "Errors  " + errors;

                        CSVFileHelper.AppendRecord(@"\Temp\AppTrackerImportErrors.txt", new string[] { "Errors" }, new string[] { error }, false);
                    }

                    Application.DoEvents();
                }
                if (errors > 0)
                {
                    MessageBox.Show("Import errors have been written to the file: AppTrackerImportErrors.txt on the root of your machine.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
            catch (Exception ex)
            {
                lblLoadText.Text = "Error: " + ex.Message;
                lblLoadText.ForeColor = System.Drawing.Color.Red;
            }
        }

        /// <summary>
        /// Reads the whole file into a DataTable through CSVFileHelper. The rest of the code
        /// reaches columns only by their position.
        /// </summary>
        DataTable LoadCSVData(string Filename)
        {          
            return CSVFileHelper.ReadCSVFile(Filename, true);            
        }

        /// <summary>
        /// On success it sets CategoriesReadyToImport and returns the row count, for example
        /// "Loaded 12 Categories ". On failure it clears the flag, turns the label red, appends the
        /// message to the error file and returns it. The previously loaded table is left in place,
        /// because the assignment never runs.
        /// </summary>
        string LoadCategories()
        {
            try
            {
                _categoriesTable = LoadCSVData(txtImportCategoriesFile.Text);
                lblLoadText.ForeColor = System.Drawing.Color.Black;
                CategoriesReadyToImport = true; 
                return "Loaded " + _categoriesTable.Rows.Count + " Categories ";
            }
            catch (Exception ex)
            {                
                lblLoadText.ForeColor = System.Drawing.Color.Red;
                CategoriesReadyToImport = false;

                CSVFileHelper.AppendRecord(@"\Temp\AppTrackerImportErrors.txt", new string[] { "Errors" }, new string[] { ex.Message }, false);
                
                return "Error: " + ex.Message;
            }
        }


        /// <summary>
        /// Works like LoadCategories for the products file. It runs second, which is why its
        /// success path looks at CategoriesReadyToImport before resetting the label colour.
        /// </summary>
        string LoadProducts()
        {
            try
            {
                _productsTable = LoadCSVData(txtImportProductsFile.Text);
                // The label stays red when the categories, loaded first, failed.
                if (CategoriesReadyToImport)
                    lblLoadText.ForeColor = System.Drawing.Color.Black;
                ProductsReadyToImport = true; 
                return "Loaded " + _productsTable.Rows.Count + " Products ";
            }
            catch (Exception ex)
            {                
                lblLoadText.ForeColor = System.Drawing.Color.Red;
                ProductsReadyToImport = false;

                CSVFileHelper.AppendRecord(@"\Temp\AppTrackerImportErrors.txt", new string[] { "Errors" }, new string[] { ex.Message }, false);

                return "Error: " + ex.Message;
            }
        }

        /// <summary>
        /// Returns an empty string on success, or error text that the caller counts. The lookup and
        /// the map both use the trimmed ref, so " 10" and "10" are the same key.
        /// </summary>
        String ImportCategory(DataRow categoryRow)
        {
            // The map is never cleared, so importing the same categories file again in this
            // session reports every row as already present. Refs added as parent entries count
            // too; a ref that is a row of the file is never added as one (see below).
            if (_categoryRefIDstoIDs.ContainsKey(categoryRow[CATEGORY_CATEGORYREFID].ToString().Trim()))
            {
                string categoryID = "";
                _categoryRefIDstoIDs.TryGetValue(categoryRow[CATEGORY_CATEGORYREFID].ToString().Trim(), out categoryID);

                return "Category " + categoryRow[CATEGORY_DESCRIPTION].ToString().Trim() + " already exists in the database with guid " + categoryID + ". Skipping add.";
            }
            
            // The category is created before the try block so that the catch can quote its
            // description. If parsing fails before Description is set, the message shows no
            // description.
            AT_ProductCategory category = new AT_ProductCategory();

            try
            {
                category.IsMultiSiteShared = AppTrackerConfig.Config.ApplicationSiteConfig.MultiSiteConfig.DefaultShareCategory;
                category.CategoryID = "";
                category.UserID = AppTrackerDatabaseHelper.Instance.GetAdminUser().UserID;
                category.CategoryCode = categoryRow[CATEGORY_CATEGORYCODE].ToString().Trim();
                category.Description = categoryRow[CATEGORY_DESCRIPTION].ToString().Trim();
                // bool.Parse accepts only "true" or "false", in any letter case. Any other text,
                // such as "1" or "yes", throws, and the row is reported as an error.
                category.Bookable = bool.Parse(categoryRow[CATEGORY_BOOKABLE].ToString().Trim());

                // With a blank code, the parent is the existing category whose code is "PROD"; if
                // there is none, First throws and the row becomes an error. Otherwise the parent
                // is the fixed category found by code and the Bookable flag.
                if (string.IsNullOrEmpty(category.CategoryCode))
                    category.ParentCategory = AppTrackerDatabaseHelper.Instance.GetProductCategories().First(x => x.CategoryCode == "PROD").CategoryID;
                else
                    category.ParentCategory = AppTrackerDatabaseHelper.Instance.GetFixedProductCategoryByCodeAndType(category.CategoryCode, category.Bookable).CategoryID;

                category.BookingType = categoryRow[CATEGORY_BOOKINGTYPE].ToString().Trim();
                category.CategoryType = ProductCategoryType.Custom;

                category.EntryDate = DateTime.Now;
                category.UpdatedDate = category.EntryDate;                         

                // If the insert throws, the ref is never mapped. Any product row that points at
                // this ref then gets a blank CategoryID.
                string categoryID = AppTrackerDatabaseHelper.Instance.InsertProductCategory(category);

                string refID = categoryRow[CATEGORY_CATEGORYREFID].ToString().Trim();
                // Dictionary.Add throws on a duplicate key. The key here is trimmed, as is the
                // lookup at the top of the method, so a repeated ref is skipped there instead.
                _categoryRefIDstoIDs.Add(refID, categoryID);

                // The parent column is recorded against the resolved parent category ID, so
                // products may reference a parent ref directly. Only the first row with a given
                // parent ref sets it; later rows with the same parent ref leave the entry as it
                // is. A parent ref that is a row of the file is left for that row to map, and a
                // blank parent column is not mapped.
                string parentRefID = categoryRow[CATEGORY_PARENTCATEGORY].ToString().Trim();
                // Example: rows 10 and 11 both name parent 5, and there is no row 5. Row 10 maps
                // 10 and then 5; row 11 maps only 11. The Any check scans the whole table for
                // every row, so its cost grows with the square of the row count.
                if (parentRefID != string.Empty
                    && !_categoryRefIDstoIDs.ContainsKey(parentRefID)
                    && !_categoriesTable.Rows.Cast<DataRow>().Any(row => row[CATEGORY_CATEGORYREFID].ToString().Trim() == parentRefID))
                {
                    _categoryRefIDstoIDs.Add(parentRefID, category.ParentCategory);
                }                              
            }
            catch (Exception ex)
            {                
                return "Import category (" + category.Description + " ) Error: " + ex.Message;
            }

            return "";
        }

        /// <summary>
        /// Returns an empty string on success, or error text. A category ref that is missing from
        /// the map does not fail the row; the product is inserted with a blank CategoryID.
        /// </summary>
        String ImportProduct(DataRow productRow)
        {   
            AT_Product product = new AT_Product();

            try
            {             
                
                // The share flag comes from the multi-site configuration, not from the file.
                product.IsMultiSiteShared = AppTrackerConfig.Config.ApplicationSiteConfig.MultiSiteConfig.DefaultShareProduct;
                product.UserID = "";                         

                // The supplier is looked up by the code "[Default]" again for every row.
                product.SupplierID = AppTrackerDatabaseHelper.Instance.GetSupplierIDBySupplierCode("[Default]");

                string categoryRef = productRow[PRODUCT_CATEGORYREFID].ToString().Trim();

                string categoryID = "";
                if (_categoryRefIDstoIDs.TryGetValue(categoryRef, out categoryID))
                {
                    product.CategoryID = categoryID;
                }
                else
                    product.CategoryID = "";

                product.Description = productRow[PRODUCT_DESCRIPTION].ToString().Trim();            

                product.ProductTypeValue = AT_Product.GetProductType(productRow[PRODUCT_PRODUCTTYPE].ToString().Trim());
                // int.Parse on trimmed text throws on a blank or non-numeric cell, which turns the
                // whole row into an error.
                product.Duration = int.Parse(productRow[PRODUCT_DURATION].ToString().Trim());
                product.PackQuantity = int.Parse(productRow[PRODUCT_PACKQUANTITY].ToString().Trim());
                // Entry, update and valid dates all share one DateTime.Now value, and the product
                // is given the largest possible expiry date.
                product.EntryDate = product.UpdatedDate = product.ValidDate = DateTime.Now;
                product.ExpiryDate = DateTime.MaxValue;

                product.ExpiryPeriod = productRow[PRODUCT_EXPIRYPERIOD].ToString().Trim();
                product.ItemCode = productRow[PRODUCT_ITEMCODE].ToString().Trim();
                // ItemType and the two prices are converted from the raw cell rather than from
                // trimmed text, unlike the other columns.
                product.ItemType = Convert.ToInt32(productRow[PRODUCT_ITEMTYPE]);
                product.BarCode = productRow[PRODUCT_BARCODE].ToString().Trim();
                product.RetailPrice = Convert.ToDouble(productRow[PRODUCT_RETAILPRICE]);
                product.TradePrice = Convert.ToDouble(productRow[PRODUCT_TRADEPRICE]);

                // This column is passed to the XML reader untrimmed. Whatever the reader returns
                // is cast to ProductConfig and added before the stock settings.
                string config = productRow[PRODUCT_CONFIG].ToString();

                product.Config.AddConfig((ProductConfig) Ixvivik.IxvivikCommon.GeneralHelper.XmlHelper.ReadXml(config, typeof(ProductConfig)));

                product.Deleted = false;

                // The stock settings are parsed before the insert. If one of the stock columns
                // fails to parse, the product is not inserted, and the row is counted as an error.
                // Only the value 1 turns on stock monitoring; any other integer turns it off, and
                // text that is not an integer throws.
                ProductStockConfig stockConfig = new ProductStockConfig { MonitorStock = int.Parse(productRow[PRODUCT_MONITOR_STOCK].ToString().Trim()) == 1 ? true : false,
                     StockLevel = Convert.ToInt32(productRow[PRODUCT_CURRENT_STOCK]),
                     LowStockLevel = Convert.ToInt32(productRow[PRODUCT_LOW_STOCK_WARNING]),
                     DefaultRestockQuantity = Convert.ToInt32(productRow[PRODUCT_DEFAULT_RESTOCK])
                };

                product.Config.AddConfig(stockConfig);
                AppTrackerDatabaseHelper.Instance.InsertProduct(product);
                // SaveConfig runs only after InsertProduct returns. If the insert throws, the
                // catch below skips it.
                product.Config.SaveConfig();
            }
            catch (Exception ex)
            {               
                // If the failure comes before the description is assigned, the message shows an
                // empty description.
                return "Import product (" + product.Description + " ) Error: " + ex.Message;                
            }

            return "";
        }
        
    }
}
