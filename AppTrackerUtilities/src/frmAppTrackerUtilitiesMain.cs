/*
 * Builds a fixed-size main window whose tab control fills it, with one tab page per utility
 * control.
 */
using System.Windows.Forms;
using AppTrackerUtilities.Controls;

namespace AppTrackerUtilities
{
    /// <summary>
    /// The main window: one tab per utility, titled with the brand name.
    /// </summary>
    public class frmAppTrackerUtilitiesMain : Form
    {
        private TabControl tabUtilities;

        public frmAppTrackerUtilitiesMain()
        {
            InitializeComponent();
            // Set after InitializeComponent, so it replaces any title set there.
            this.Text = AppTrackerBrand.BrandHelper.BrandName + " Utilities";
        }

        private void InitializeComponent()
        {
            this.tabUtilities = new TabControl();
            this.SuspendLayout();
            // 
            // tabUtilities
            // 
            this.tabUtilities.Dock = DockStyle.Fill;
            this.tabUtilities.Name = "tabUtilities";
            AddPage("Config Editor", new ctrConfigEditor());
            AddPage("Import", new ctrImport());
            AddPage("Import Customers", new ctrImportCustomers());
            AddPage("Import Products", new ctrImportProducts());
            AddPage("Options", new ctrOptions());
            AddPage("Database Maintenance", new ctrDatabaseMaintenance());
            // 
            // frmAppTrackerUtilitiesMain
            // 
            this.ClientSize = new System.Drawing.Size(776, 326);
            this.Controls.Add(this.tabUtilities);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmAppTrackerUtilitiesMain";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Pages appear in the order this is called.
        /// </summary>
        private void AddPage(string Title, UserControl Utility)
        {
            TabPage page = new TabPage(Title);
            page.Controls.Add(Utility);
            this.tabUtilities.TabPages.Add(page);
        }
    }
}
