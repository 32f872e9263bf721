using System;
using System.Windows.Forms;
using log4net;

namespace AppTrackerUtilities.Controls
{
	/// <summary>
	/// Summary description for ctrDatabaseMaintenance.
	/// </summary>
	public class ctrDatabaseMaintenance : UserControl
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ctrDatabaseMaintenance));

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ctrDatabaseMaintenance()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		private void ctrDatabaseMaintenance_Load(object sender, EventArgs e)
		{
			if (DesignMode)
				return;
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
			this.SuspendLayout();
			// 
			// ctrDatabaseMaintenance
			// 
			this.Name = "ctrDatabaseMaintenance";
			this.Size = new System.Drawing.Size(760, 290);
			this.Load += new System.EventHandler(this.ctrDatabaseMaintenance_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Divides by 1,024,000, not 1,048,576, so 2,048,000 bytes gives 2. Integer division
		/// truncates, so files under that size give 0.
		/// </summary>
		protected long GetFileSizeMB(string Filename)
		{
			return GetFileSize(Filename)/1024000;
		}
		/// <summary>
		/// Integer division truncates: 1,500 bytes gives 1 and anything under 1,024 bytes gives 0.
		/// </summary>
		protected long GetFileSizeK(string Filename)
		{
			return GetFileSize(Filename)/1024;
		}
		/// <summary>
		/// Throws if the file does not exist, since FileInfo.Length requires an existing file.
		/// </summary>
		protected long GetFileSize(string Filename)
		{
			return new System.IO.FileInfo(Filename).Length;
		}
	}
}
