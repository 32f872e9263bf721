/*
 * Tests the utilities program's main window and its config editor and options controls against the
 * shared database set up by UtilitiesFixture. Each control is shown on a form of its own, and
 * modal message boxes are answered by a timer while a click or selection runs. ConfigEditor
 * exposes the editor's protected save and load steps. The tests write to state that the whole
 * collection shares: config rows, a terminal 2 row, the connection string for a moment and a
 * registry value. A later test therefore sees what an earlier one left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppTracker.Common;
using AppTracker.Common.Config;
using AppTrackerUtilities;
using AppTrackerUtilities.Controls;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    [Collection(UtilitiesFixture.Collection)]
    public class UtilitiesTests
    {
        /// <summary>
        /// Subclasses the editor only to reach its protected SaveConfiguration and
        /// LoadConfiguration; Reload passes null as the load argument.
        /// </summary>
        private class ConfigEditor : ctrConfigEditor
        {
            public bool Save() => SaveConfiguration();
            public void Reload() => LoadConfiguration(null);
        }

        /// <summary>Shows a control on a form of its own, as the main window's tab does.</summary>
        internal static Form Show(Control control)
        {
            Form form = new Form();
            form.Controls.Add(control);
            form.Show();
            // Handles pending messages so that load and layout code has run and the controls are
            // filled before the test looks them up.
            Application.DoEvents();
            return form;
        }

        internal static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls; Single throws when no control, or more than one, has
            // the name.
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>Clicks a button, answering the message boxes it shows.</summary>
        internal static void Click(Button button, DialogResult answer) => Answer(button.PerformClick, answer);

        internal static void Answer(Action action, DialogResult answer)
        {
            // A Windows Forms timer ticks on the UI thread, so it fires only while a modal dialog
            // opened by the action pumps messages. Each tick sets DialogResult on every open modal
            // form, which closes it. The using block disposes the timer once the action returns,
            // so later dialogs are left alone.
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                        form.DialogResult = answer;
                };
                timer.Start();
                action();
            }
        }

        /// <summary>
        /// Turns items into their strings, so the lists compare with string arrays.
        /// </summary>
        internal static string[] Items(ComboBox box) => box.Items.Cast<object>().Select(i => i.ToString()).ToArray();

        [Fact]
        public void StartUpFillsTheConfigAndIDsFromTheShippedFilesAndTheDatabase()
        {
            AppTrackerConfig config = AppTrackerConfig.Config;
            // These values come from the fixture's start-up reading the shipped files and the new
            // database.
            Assert.Equal(AppTrackerConfigHelper.GetDataDirectory() + "Config/", config.ApplicationNameConfig.ApplicationConfigDirectory);
            Assert.Equal("1", config.ApplicationTerminalConfig.TerminalID);
            Assert.Equal(1, config.GeneralConfig.CompanyConfig.SiteID);
            Assert.False(config.GeneralConfig.HardwareConfig.TouchScreenConfig.TouchScreenEnabled);
            Assert.True(config.ApplicationSiteConfig.MultiSiteConfig.DefaultShareProduct);
            Assert.False(config.ApplicationSiteConfig.MultiSiteConfig.DefaultShareServiceMinutes);
            Assert.Equal("YOUR_IXVIVIK_COMMON_LICENSE_KEY", config.LicenseConfig.GetLicenseKey("Utilities", "IxvivikCommon"));
            Assert.NotNull(config.VersionConfig);
            Assert.NotNull(CalendarConfigHelper.Config);
            DatabaseIdsConfig ids = AppTrackerDatabaseHelper.Instance.IDConfig;
            // The fixture sets the company to 1, and the site and terminal come from the config,
            // both 1 here.
            Assert.Equal(new[] { 1, 1, 1 }, new[] { ids.CompanyID, ids.ActiveSiteID, ids.TerminalID });
            // The current user is the admin user's ID, kept as a string.
            Assert.Equal("1", AppTrackerDatabaseHelper.Instance.CurrentUserID);

            // A database that has tables is left as it is.
            AppTrackerConfigHelper.SetupDatabase();
            // Still one user, the admin made on the first setup, so the second call added nothing.
            Assert.Single(UtilitiesFixture.Sql("SELECT UserID FROM AT_User").Rows);
            // Then Main opens the window with its six pages.
            Assert.Equal(6, Find<TabControl>(new frmAppTrackerUtilitiesMain(), "tabUtilities").TabPages.Count);
        }

        [Fact]
        public void ConfigEditorListsTheRowsSavesAnEditAndRejectsMalformedXml()
        {
            ConfigEditor editor = new ConfigEditor();
            using (Show(editor))
            {
                ComboBox names = Find<ComboBox>(editor, "cboConfiguration");
                TextBox value = Find<TextBox>(editor, "txtConfigValue");
                // Terminal 1's config rows, one name per row.
                Assert.Equal(new[] { "ApplicationSiteConfig", "CalendarConfig", "GeneralConfig", "ThemeConfig", "VersionConfig" }, Items(names));

                names.SelectedItem = "ThemeConfig";
                Assert.Contains("<TouchScreenKeyboardTheme>Default</TouchScreenKeyboardTheme>", value.Text);
                value.Text = "<ThemeConfig><TouchScreenKeyboardTheme>Blue</TouchScreenKeyboardTheme></ThemeConfig>";
                // Save returns true for well-formed XML.
                Assert.True(editor.Save());
                value.Text = "<ThemeConfig>";
                // Malformed XML throws a plain Exception with this message, and the saved Blue
                // value stays, as the reload below shows.
                Assert.Equal("Configuration is not valid Xml", Assert.Throws<Exception>(() => editor.Save()).Message);

                // Reload reads the rows from the database again, so the Blue value found after it
                // comes from storage, not from the text box.
                editor.Reload();
                names.SelectedItem = "ThemeConfig";
                Assert.Contains("<TouchScreenKeyboardTheme>Blue</TouchScreenKeyboardTheme>", value.Text);
                AppTrackerConfigHelper.SetGeneralConfig();
                // SetGeneralConfig reloads the config from the database, so the saved theme
                // reaches AppTrackerConfig.
                Assert.Equal("Blue", AppTrackerConfig.Config.ThemeConfig.TouchScreenKeyboardTheme);
            }
        }

        [Fact]
        public void SwitchingTerminalListsThatTerminalsRows()
        {
            // INSERT IGNORE skips the row instead of failing where a key already holds it.
            UtilitiesFixture.Sql("INSERT IGNORE INTO AT_Config (TerminalID, ConfigName, ConfigValue) VALUES (2, 'GeneralConfig', @Value)",
                new Dictionary<string, object> { { "@Value", "<GeneralConfig />" } });
            ConfigEditor editor = new ConfigEditor();
            using (Show(editor))
            {
                ComboBox terminals = Find<ComboBox>(editor, "cmbTerminalSelect");
                // The terminal list now holds 1 and 2, one per terminal that has rows.
                Assert.Equal(new[] { "1", "2" }, Items(terminals));
                terminals.SelectedItem = "2";
                Assert.Equal(new[] { "GeneralConfig" }, Items(Find<ComboBox>(editor, "cboConfiguration")));
                // Choosing a terminal also switches IDConfig.TerminalID to it.
                Assert.Equal(2, AppTrackerDatabaseHelper.Instance.IDConfig.TerminalID);
                terminals.SelectedItem = "1";
                Assert.Equal(5, Find<ComboBox>(editor, "cboConfiguration").Items.Count);
                Assert.Equal(1, AppTrackerDatabaseHelper.Instance.IDConfig.TerminalID);

                // When terminal 2's rows can't be read, Save still goes to terminal 1, whose rows stay shown.
                DatabaseConnectionConfig connection = AppTrackerConfig.Config.DatabaseConnectionConfig;
                string shipped = connection.ConnectionString;
                // The fixture never creates this database name, so reading terminal 2's rows fails
                // and the editor shows a box, answered OK. The shipped string is put back
                // afterwards for the later tests.
                connection.ConnectionString = shipped.Replace(UtilitiesFixture.TestDatabase, "apptracker_unreachable");
                Answer(() => terminals.SelectedItem = "2", DialogResult.OK);
                connection.ConnectionString = shipped;
                Assert.Equal(1, AppTrackerDatabaseHelper.Instance.IDConfig.TerminalID);
            }
        }

        [Fact]
        public void OptionsEnablesThenDisablesSecureShell()
        {
            // Reads the shell value from the registry; the result is null while the value is not
            // there.
            Func<object> shell = () => ctrOptions.SECURESHELL_KEY.OpenSubKey(ctrOptions.SECURESHELL_SUBKEY).GetValue(ctrOptions.SECURESHELL_VALUE);
            // throwOnMissingValue is false, so the test begins with no shell value whether or not
            // one was set before.
            ctrOptions.SECURESHELL_KEY.OpenSubKey(ctrOptions.SECURESHELL_SUBKEY, true).DeleteValue(ctrOptions.SECURESHELL_VALUE, false);
            ctrOptions options = new ctrOptions();
            using (Show(options))
            {
                Button enable = Find<Button>(options, "cmdSecureShellEnable");
                Button disable = Find<Button>(options, "cmdSecureShellDisable");
                Assert.True(enable.Enabled && !disable.Enabled);

                // Yes answers the confirmation box that the enable button shows.
                Click(enable, DialogResult.Yes);
                // The registry value uses backslashes, so the brand directory's forward slashes
                // are converted before the comparison.
                string brandDirectory = AppTrackerConfig.Config.ApplicationNameConfig.ApplicationBrandDirectory.Replace("/", @"\");
                Assert.Equal("mshta \"" + brandDirectory + @"SecureShell\SecureShell.hta""", shell());
                Assert.True(!enable.Enabled && disable.Enabled);

                // OK closes the message that the disable button shows, after which the value is
                // gone.
                Click(disable, DialogResult.OK);
                Assert.Null(shell());
                Assert.True(enable.Enabled && !disable.Enabled);
            }
        }
    }
}
