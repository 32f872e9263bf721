/*
 * Lets a user view and edit named XML configuration values for a terminal, read from and saved to
 * the AppTracker database. On load it fills the terminal list when the connection string names a
 * data source, then reads the local terminal's configuration into _configurationDT and lists its
 * ConfigName values. Choosing a name shows its ConfigValue as indented XML. Editing locks the name
 * list and enables Save and Cancel. Cancel shows the cached value again. Save checks that the text
 * is XML, writes it for the terminal held in the database helper's IDConfig, and updates the
 * cached row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using log4net;

namespace AppTrackerUtilities.Controls
{
	/// <summary>
	/// Summary description for ctrConfigEditor.
	/// </summary>
	public class ctrConfigEditor : System.Windows.Forms.UserControl
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ctrConfigEditor));

		private System.Windows.Forms.Label lblConfig;
		private System.Windows.Forms.ComboBox cboConfiguration;
		private System.Windows.Forms.TextBox txtConfigValue;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private Button btnSave;
		private Button btnCancel;
		private Label label1;
		private ComboBox cmbTerminalSelect;

		/// <summary>
		/// Cached rows for the loaded terminal, each with ConfigName and ConfigValue columns;
		/// lookups, display and save all read this table rather than the database.
		/// </summary>
		private DataTable _configurationDT;
		private List<string> _currentTerminals;
		protected const string CURRENT_TERMINAL_STRING = "Current";

		public ctrConfigEditor()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		private void ctrConfigEditor_Load(object sender, EventArgs e)
		{
			// Skips the database calls while the control is hosted in the designer.
			if (DesignMode)
				return;

			LoadTerminalIDs();
			// A null terminal ID reads the configuration and selects the terminal ID from the
			// application's own settings.
			LoadConfiguration(null); // Load the local config
		}
			
			

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			this.lblConfig = new System.Windows.Forms.Label();
			this.cboConfiguration = new System.Windows.Forms.ComboBox();
			this.txtConfigValue = new System.Windows.Forms.TextBox();
			this.btnSave = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.cmbTerminalSelect = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// lblConfig
			// 
			this.lblConfig.Location = new System.Drawing.Point(8, 12);
			this.lblConfig.Name = "lblConfig";
			this.lblConfig.Size = new System.Drawing.Size(80, 16);
			this.lblConfig.TabIndex = 0;
			this.lblConfig.Text = "Configuration";
			// 
			// cboConfiguration
			// 
			this.cboConfiguration.Location = new System.Drawing.Point(88, 8);
			this.cboConfiguration.Name = "cboConfiguration";
			this.cboConfiguration.Size = new System.Drawing.Size(336, 21);
			this.cboConfiguration.TabIndex = 1;
			this.cboConfiguration.SelectedIndexChanged += new System.EventHandler(this.cboConfiguration_SelectedIndexChanged);
			// 
			// txtConfigValue
			// 
			this.txtConfigValue.Location = new System.Drawing.Point(16, 40);
			this.txtConfigValue.Multiline = true;
			this.txtConfigValue.Name = "txtConfigValue";
			this.txtConfigValue.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtConfigValue.Size = new System.Drawing.Size(728, 208);
			this.txtConfigValue.TabIndex = 2;
			this.txtConfigValue.TextChanged += new System.EventHandler(this.txtConfigValue_TextChanged);
			// 
			// btnSave
			// 
			this.btnSave.Location = new System.Drawing.Point(672, 256);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(75, 23);
			this.btnSave.TabIndex = 3;
			this.btnSave.Text = "Save";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(584, 256);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(588, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(71, 16);
			this.label1.TabIndex = 5;
			this.label1.Text = "Terminal ID";
			// 
			// cmbTerminalSelect
			// 
			this.cmbTerminalSelect.Location = new System.Drawing.Point(658, 8);
			this.cmbTerminalSelect.Name = "cmbTerminalSelect";
			this.cmbTerminalSelect.Size = new System.Drawing.Size(86, 21);
			this.cmbTerminalSelect.TabIndex = 6;
			this.cmbTerminalSelect.SelectedIndexChanged += new System.EventHandler(this.cmbTerminalSelect_SelectedIndexChanged);
			// 
			// ctrConfigEditor
			// 
			this.Controls.Add(this.cmbTerminalSelect);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.txtConfigValue);
			this.Controls.Add(this.cboConfiguration);
			this.Controls.Add(this.lblConfig);
			this.Name = "ctrConfigEditor";
			this.Size = new System.Drawing.Size(760, 290);
			this.Load += new System.EventHandler(this.ctrConfigEditor_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void cboConfiguration_SelectedIndexChanged(object sender, EventArgs e)
		{
			DataRow configuration = GetConfiguration(cboConfiguration.Text);
			if (configuration != null)
			{
				txtConfigValue.Text = IndentXMLString(configuration["ConfigValue"].ToString());
				// Clears any selection that the new text would otherwise carry.
				txtConfigValue.SelectionLength = 0;
			}
			// Setting the text above raises txtConfigValue_TextChanged, which enables the buttons,
			// so they are reset after it to show an unedited state.
			btnCancel.Enabled = false;
			btnSave.Enabled = false;
			cboConfiguration.Enabled = true;
		}

		private void cmbTerminalSelect_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Any failure here (no selection, non-numeric terminal or site ID, a failed read) is
			// shown, and the current configuration stays loaded.
			try
			{
				// The helper's IDConfig is shared state: the save later reads TerminalID from it,
				// so it is set only once the configuration for this terminal is loaded.
				var idConfig =
					new AppTracker.Common.DatabaseIdsConfig
						{
							CompanyID = 1, 
							ActiveSiteID = Convert.ToInt32(AppTracker.Common.Config.AppTrackerConfig.Config.GeneralConfig.CompanyConfig.SiteID),
							TerminalID = Convert.ToInt32(cmbTerminalSelect.SelectedValue.ToString()),
						};
				LoadConfiguration(idConfig.TerminalID.ToString());
				AppTracker.Common.AppTrackerDatabaseHelper.Instance.IDConfig = idConfig;
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error loading configuration: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Runs on any change, including the programmatic one when a name is chosen, so switching
		/// names is blocked until Save or Cancel.
		/// </summary>
		private void txtConfigValue_TextChanged(object sender, EventArgs e)
		{
			cboConfiguration.Enabled = false;
			btnCancel.Enabled = true;
			btnSave.Enabled = true;
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			cboConfiguration.Enabled = true;
			// Discards the edit by reloading the text from the cached row.
			RefreshSelectedConfiguration();
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			try
			{
				if (MessageBox.Show("Are you sure you want to save the new Configuration?", "Information", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
				{
					return;
				}

				// A false result (no row matching the chosen name) still re-enables the list and
				// refreshes from the cache.
				SaveConfiguration();
				cboConfiguration.Enabled = true;
				RefreshSelectedConfiguration();
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error saving configuration: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		protected void LoadTerminalIDs()
		{
			// First check that we have a connection to the database
			if (GetServerNameFromConnectionString(AppTracker.Common.Config.AppTrackerConfig.Config.DatabaseConnectionConfig.ConnectionString) != null)
			{
				_currentTerminals = AppTracker.Common.AppTrackerDatabaseAdminHelper.GetCurrentTerminalIDs();
			}

			// The list stays null when no data source was found, and the terminal combo is then
			// disabled.
			if (_currentTerminals == null || _currentTerminals.Count == 0)
			{
				cmbTerminalSelect.Enabled = false;
				return;
			}

			cmbTerminalSelect.Enabled = true;
			// Binding a list to a ComboBox can select its first entry and raise
			// cmbTerminalSelect_SelectedIndexChanged.
			cmbTerminalSelect.DataSource = _currentTerminals;
		}

		protected string GetServerNameFromConnectionString(string connectionString)
		{
			const string validDataSource = "Data Source";
			var connectionStringArray = AppTracker.Common.Config.AppTrackerConfig.Config.DatabaseConnectionConfig.ConnectionString.Split(';');
			foreach (var item in connectionStringArray)
			{
				if (item.Trim().StartsWith(validDataSource))
				{
					// Keeps the text after the last '=' and drops "\SQLExpress", so " Data Source
					// = MYHOST\SQLExpress" gives "MYHOST". The replace is case-sensitive.
					return item.Substring(item.LastIndexOf('=') + 1).Trim().Replace("\\SQLExpress", "");	// Only return the portion after '=' in the datasource connection string
				}
			}

			return null;
		}
		protected void LoadConfiguration(string optionalTerminalId)
		{
			_configurationDT = ReadConfiguration(optionalTerminalId);
			// A null or empty ID selects the application's configured terminal, and any other
			// value selects that ID. Changing the selection can raise
			// cmbTerminalSelect_SelectedIndexChanged.
			if (string.IsNullOrEmpty(optionalTerminalId))
				cmbTerminalSelect.SelectedItem = AppTracker.Common.Config.AppTrackerConfig.Config.ApplicationTerminalConfig.TerminalID;
			else
				cmbTerminalSelect.SelectedItem = optionalTerminalId;

			// With a null table the previous names stay in the list.
			if (_configurationDT != null)
			{
				cboConfiguration.Items.Clear();

				foreach (DataRow row in _configurationDT.Rows)
				{
					cboConfiguration.Items.Add(row["ConfigName"].ToString());
				}

				// Select the first Item in the combobox
				if (cboConfiguration.Items.Count > 0)
					cboConfiguration.SelectedIndex = 0;
			}
		}

		protected DataTable ReadConfiguration(string optionalTerminalID)
		{
			return AppTracker.Common.AppTrackerDatabaseHelper.Instance.GetAllConfigForTerminal(optionalTerminalID);
		}

		protected void RefreshSelectedConfiguration()
		{
			cboConfiguration_SelectedIndexChanged(cboConfiguration, null);
		}

		protected DataRow GetConfiguration(string ConfigName)
		{
			// Single quotes are doubled for the DataTable filter syntax, so O'Brien becomes
			// ConfigName='O''Brien'. A null name matches an empty name, and only the first match
			// is used.
			DataRow[] rows = _configurationDT.Select("ConfigName='" + (ConfigName ?? string.Empty).Replace("'", "''") + "'");
			if (rows.Length < 1)
				return null;

			return rows[0];
		}

		protected bool SaveConfiguration()
		{
			DataRow Configuration = GetConfiguration(cboConfiguration.Text);
			if (Configuration == null)
				return false;

			// Validate Xml string
			try
			{
				// The document is parsed only to validate the text. Any parse error becomes a
				// plain message that btnSave_Click shows.
				var document = new System.Xml.XmlDocument();
				document.LoadXml(txtConfigValue.Text);
			}
			catch
			{
				throw new Exception("Configuration is not valid Xml");
			}

			// The terminal comes from the helper's IDConfig, set when a terminal was picked, not
			// from the combo's current text.
			AppTracker.Common.AppTrackerDatabaseHelper.Instance.UpdateConfigValue(Configuration["ConfigName"].ToString(), txtConfigValue.Text, AppTracker.Common.AppTrackerDatabaseHelper.Instance.IDConfig.TerminalID.ToString());
			// Updating the cached row lets the refresh after saving show the saved text.
			Configuration["ConfigValue"] = txtConfigValue.Text;

			return true;
		}
		
		/// <summary>
		/// Re-serialises the XML with indentation through a memory stream and returns it as a
		/// string.
		/// </summary>
		private static string IndentXMLString(string xml)
		{
			var outXml = string.Empty;
			var ms = new System.IO.MemoryStream();
			// Create a XMLTextWriter that will send its output to a memory stream
			var writer = new System.Xml.XmlTextWriter(ms, System.Text.Encoding.Unicode);
			// Create a new XML document for the given XML string.
			var doc = new System.Xml.XmlDocument();
        
			try
			{
				// Load the XmlDocument with the XML.
				doc.LoadXml(xml);
				writer.Formatting = System.Xml.Formatting.Indented;
            
				// Write the XML into the formatting writer.
				doc.WriteContentTo(writer);
				writer.Flush();
				ms.Seek(0, System.IO.SeekOrigin.Begin);
            
				// Have the XML read into a string and return it.
				outXml = new System.IO.StreamReader(ms).ReadToEnd();
			}
			catch (Exception ex)
			{
				// On failure the error is shown and an empty string is returned, so the caller
				// clears the text box.
				MessageBox.Show(ex.ToString());
			}
        
			return outXml;
		}
	}
}
