/*
 * Turns a per-user "Secure Shell" on or off by writing or deleting the Winlogon Shell value under
 * HKEY_CURRENT_USER. When set, the value holds an mshta command that runs an .hta file from the
 * application's brand directory. On load and after each change, EnabledDisableSecureShellButtons
 * reads the value back and enables just one of the two buttons. Changes apply only from the next
 * logon, as the messages tell the user.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using log4net;
using Microsoft.Win32;

using AppTracker.Common.Config;

namespace AppTrackerUtilities.Controls
{
    public class ctrOptions : UserControl
    {
        private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(ctrOptions));

        /// <summary>
        /// Winlogon reads this per-user Shell value in place of the default shell.
        /// </summary>
        public static RegistryKey SECURESHELL_KEY = Registry.CurrentUser;
        public static string SECURESHELL_SUBKEY = @"Software\Microsoft\Windows NT\CurrentVersion\Winlogon";
        public static string SECURESHELL_VALUE = "Shell";

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button cmdSecureShellEnable;
        private System.Windows.Forms.Button cmdSecureShellDisable;

        public ctrOptions()
        {
            InitializeComponent();
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ctrOptions));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cmdSecureShellDisable = new System.Windows.Forms.Button();
            this.cmdSecureShellEnable = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cmdSecureShellDisable);
            this.groupBox1.Controls.Add(this.cmdSecureShellEnable);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(736, 144);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Secure Shell";
            // 
            // cmdSecureShellDisable
            // 
            this.cmdSecureShellDisable.Location = new System.Drawing.Point(120, 104);
            this.cmdSecureShellDisable.Name = "cmdSecureShellDisable";
            this.cmdSecureShellDisable.Size = new System.Drawing.Size(88, 23);
            this.cmdSecureShellDisable.TabIndex = 2;
            this.cmdSecureShellDisable.Text = "Disable";
            this.cmdSecureShellDisable.Click += new System.EventHandler(this.cmdSecureShellDisable_Click);
            // 
            // cmdSecureShellEnable
            // 
            this.cmdSecureShellEnable.Location = new System.Drawing.Point(16, 104);
            this.cmdSecureShellEnable.Name = "cmdSecureShellEnable";
            this.cmdSecureShellEnable.Size = new System.Drawing.Size(88, 23);
            this.cmdSecureShellEnable.TabIndex = 1;
            this.cmdSecureShellEnable.Text = "Enable";
            this.cmdSecureShellEnable.Click += new System.EventHandler(this.cmdSecureShellEnable_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(712, 72);
            this.label1.TabIndex = 0;
            this.label1.Text = resources.GetString("label1.Text");
            // 
            // ctrOptions
            // 
            this.Controls.Add(this.groupBox1);
            this.Name = "ctrOptions";
            this.Size = new System.Drawing.Size(760, 290);
            this.Load += new System.EventHandler(this.ctrOptions_Load);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private void ctrOptions_Load(object sender, EventArgs e)
        {
            // Skips the registry read when hosted in the designer.
            if (this.DesignMode == true)
                return;

            EnabledDisableSecureShellButtons();
        }

        private void cmdSecureShellEnable_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Please make sure you computer has at least two logon accounts before enabling Secure Shell.  Are you sure you want to enable Secure Shell for this account?", "Secure Shell", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.No)
            {
                return;
            }

            // Forward slashes become backslashes, and "SecureShell\" is appended directly, so the
            // configured directory must end with a separator: "C:/App/" gives
            // "C:\App\SecureShell\".
            string secureShellFolder = AppTrackerConfig.Config.ApplicationNameConfig.ApplicationBrandDirectory.Replace("/", @"\") + @"SecureShell\";
            
            string file = null;
            // SecureShellCustom.hta is used when present; otherwise SecureShell.hta is used
            // without checking that it exists.
            if (File.Exists(secureShellFolder + "SecureShellCustom.hta"))
            {
                file = secureShellFolder + "SecureShellCustom.hta";
            }
            else
            {
                file = secureShellFolder + "SecureShell.hta";
            }

            RegistryKey key = SECURESHELL_KEY.OpenSubKey(SECURESHELL_SUBKEY, true);           
            // The path is quoted so a directory containing spaces still reaches mshta as one
            // argument.
            string command = "mshta \"" + file + "\"";            
            key.SetValue(SECURESHELL_VALUE, command);
            key.Close();

            EnabledDisableSecureShellButtons();

            MessageBox.Show("You must logoff and logon on this account to activate the Secure Shell.", "Secure Shell", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void cmdSecureShellDisable_Click(object sender, EventArgs e)
        {
            RegistryKey key = SECURESHELL_KEY.OpenSubKey(SECURESHELL_SUBKEY, true);           
            // Passing false means disabling when no Shell value exists raises no error.
            key.DeleteValue(SECURESHELL_VALUE, false);
            key.Close();
            
            EnabledDisableSecureShellButtons();

            MessageBox.Show("You must logoff and logon on this account to deactivate the Secure Shell.", "Secure Shell", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public void EnabledDisableSecureShellButtons()
        {
            RegistryKey key = SECURESHELL_KEY.OpenSubKey(SECURESHELL_SUBKEY, false);

            string value = (string)key.GetValue(SECURESHELL_VALUE);
            key.Close();
            // Detection is by a case-sensitive substring check. Any Shell value containing
            // "SecureShell" counts as enabled, which the command written by Enable does through
            // its folder name.
            if (value != null && value.IndexOf("SecureShell") != -1)
            {
                cmdSecureShellDisable.Enabled = true;
                cmdSecureShellEnable.Enabled = false;
            }
            else
            {
                cmdSecureShellDisable.Enabled = false;
                cmdSecureShellEnable.Enabled = true;
            }
        }
    }
}
