/*
 * Builds a fixed-size options dialog that starts from the saved user settings, fills the port list
 * from the serial listener and the modem list from an XML file read when the dialog is
 * constructed. On OK it copies the chosen port and modem into its read-only properties, which the
 * caller reads after the dialog closes. The dialog itself writes nothing back to Settings.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

using AppTrackerCallerIDService.DataTypes;
using AppTrackerCallerIDService.Listeners;
using AppTrackerCallerIDService.Properties;

namespace AppTrackerCallerIDService
{
  /// <summary>
  /// The Options dialog: the COM port, typed or picked from the ports the listener finds, and the
  /// modem, picked from ConnectionStrings.xml beside the program. The chosen values are read back
  /// from COMPort, ConnectionString and DeviceName; Cancel leaves the current ones.
  /// </summary>
  public class DeviceOptions : Form
  {
    /// <summary>
    /// Looked up in the program's base directory; if the file is missing or malformed, the
    /// constructor throws and no dialog appears.
    /// </summary>
    private const string CONNECTION_STRINGS_FILE = "ConnectionStrings.xml";

    private ComboBox cmbCOMPort;
    private ComboBox cmbModem;
    /// <summary>
    /// Kept because cmbModem holds only names; OK maps the selected index back to this list to get
    /// the initialize string.
    /// </summary>
    private ConnectionStrings _connectionStrings;

    public string COMPort { get; private set; }
    public string ConnectionString { get; private set; }
    public string DeviceName { get; private set; }

    public DeviceOptions(ref SerialListener serialListener, AppTrackerCallerIDService service)
    {
      InitializeComponent();

      // Seeding from Settings means Cancel returns these saved values unchanged.
      COMPort = Settings.Default.COMPort;
      ConnectionString = Settings.Default.ConnectionString;
      DeviceName = Settings.Default.DeviceName;

      cmbCOMPort.Items.AddRange(serialListener.GetCOMPorts());
      // Setting Text lets a saved port show in the editable box even when the listener does not
      // report it.
      cmbCOMPort.Text = COMPort;

      string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CONNECTION_STRINGS_FILE);
      using (var stream = File.OpenRead(file))
      {
        _connectionStrings = (ConnectionStrings)new XmlSerializer(typeof(ConnectionStrings)).Deserialize(stream);
      }

      foreach (var connectionString in _connectionStrings.Strings)
      {
        cmbModem.Items.Add(connectionString.Name);
      }
      // IndexOf gives -1 when the saved name is not in the file, which leaves no modem selected.
      cmbModem.SelectedIndex = cmbModem.Items.IndexOf(DeviceName);
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
      COMPort = cmbCOMPort.Text;
      // Items were added in the same order as Strings, so the index is valid there; with no
      // selection the saved modem values stay.
      if (cmbModem.SelectedIndex >= 0)
      {
        DeviceName = _connectionStrings.Strings[cmbModem.SelectedIndex].Name;
        ConnectionString = _connectionStrings.Strings[cmbModem.SelectedIndex].InitializeString;
      }
    }

    private void InitializeComponent()
    {
      var btnOK = new Button { Text = "OK", Location = new Point(124, 80), DialogResult = DialogResult.OK };
      var btnCancel = new Button { Text = "Cancel", Location = new Point(205, 80), DialogResult = DialogResult.Cancel };
      cmbCOMPort = new ComboBox { Name = "cmbCOMPort", Location = new Point(90, 12), Width = 190 };
      cmbModem = new ComboBox { Name = "cmbModem", Location = new Point(90, 45), Width = 190, DropDownStyle = ComboBoxStyle.DropDownList };
      btnOK.Click += btnOK_Click;

      SuspendLayout();
      Controls.Add(new Label { Text = "COM Port", Location = new Point(12, 15), AutoSize = true });
      Controls.Add(new Label { Text = "Modem", Location = new Point(12, 48), AutoSize = true });
      Controls.Add(cmbCOMPort);
      Controls.Add(cmbModem);
      Controls.Add(btnOK);
      Controls.Add(btnCancel);
      AcceptButton = btnOK;
      CancelButton = btnCancel;
      ClientSize = new Size(292, 115);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = "Options";
      ResumeLayout(false);
      PerformLayout();
    }
  }
}
