using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml;
using System.Data;
using System.Data.Common;
using System.Xml.Serialization;
using log4net;
using Ixvivik.IxvivikCommon.DatabaseHelper;
using Ixvivik.IxvivikCommon.GeneralHelper;
using System.Reflection;
using Ixvivik.IxvivikCommon.FileSystemHelper;
using DevExpress.XtraReports.UI;
using CalmeTec;


namespace ElmeRia
{
	//MAIN REPORT CLASS
	//encapsulates report config and report template
	public class IxvivikReport
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(IxvivikReport));

		public string ReportFilename;
		public IxvivikReportConfig Config;
		public string ConfigContent;
		public string DataDefContent;
		public string ReportContent;
		public string ConfigBindContent;
		public DataSet DataSource;

		protected static string CONFIG_FILE;
		protected static string REPORT_FILE;
		protected static string DATADEF_FILE;

		static IxvivikReport()
		{
			CONFIG_FILE = "Report.config";
			REPORT_FILE = "Report.repx";
			DATADEF_FILE = "DataDef.xml";

			ElmeRiaLib.CheckLicense();
		}

		//flavors of the constructor
		public IxvivikReport()
		{
		}
		//this one opens the reprts as ReportFileName
		public IxvivikReport(string ReportFilename)
		{
			Open(ReportFilename);
		}
		//this one opens the reprts from a stream - useful for reading from DB
		public IxvivikReport(Stream ReportStream)
		{
			Open(ReportStream);
		}

		public void Open(string ReportFilename)
		{
			this.ReportFilename = ReportFilename;
			if (!File.Exists(ReportFilename))
			{
				throw new Exception("ReportFile[" + ReportFilename + "] not found.");
			}
			else
			{
				using (FileStream fs = new FileStream(ReportFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
				{
					Open(fs);
				}
			}
		}

		public void Open(Stream ReportStream)
		{
			MemoryStream ms = new MemoryStream();
			ReportStream.CopyTo(ms);
			try
			{
				ConfigContent = ZipHelper.GetFileContent(ms, IxvivikReport.CONFIG_FILE);
				if (ConfigContent == null)
				{
					throw new Exception("ReportConfigFile [Report.Config] not found in input stream");
				}

				DataDefContent = ZipHelper.GetFileContent(ms, IxvivikReport.DATADEF_FILE);
				if (DataDefContent == null)
				{
					throw new Exception("ReportDataDef [DataDef.xml] not found in input stream");
				}

				ReportContent = ZipHelper.GetFileContent(ms, IxvivikReport.REPORT_FILE);
				if (ReportContent == null)
				{
					throw new Exception("ReportFile [Report.repx] not found in input stream");
				}
			}
			finally
			{
				ms.Close();
			}

			try
			{
				Config = (IxvivikReportConfig)XmlHelper.ReadXml(ConfigContent, typeof(IxvivikReportConfig));
			}
			catch (Exception e)
			{
				throw new Exception("Unable to read ReportConfigFile: " + e.Message + ": ");
			}
		}

		public void SaveReport()
		{
			try
			{
				if (!File.Exists(ReportFilename))
				{
					ZipHelper.CreateZipFile(ReportFilename);
				}

				ZipHelper.AddFileContent(ReportFilename, IxvivikReport.REPORT_FILE, ReportContent);
				ZipHelper.AddFileContent(ReportFilename, IxvivikReport.CONFIG_FILE, ConfigContent);
				ZipHelper.AddFileContent(ReportFilename, IxvivikReport.DATADEF_FILE, DataDefContent);
			}
			catch (Exception e)
			{
				throw new Exception("Unable to save report: " + e.Message);
			}
		}

		public void SaveReportAs(string NewFileName)
		{
			try
			{
				ReportFilename = NewFileName;
				SaveReport();
			}
			catch (Exception e)
			{
				throw new Exception("Unable to save report as: " + e.Message);
			}
		}

		public void Bind(List<object> BindData)
		{
            if (ElmeRiaLib.CheckLicense())
            {
			//mergedata fields in config file
				ConfigBindContent = MergerHelper.MergeData(ConfigContent, BindData);
				try
				{
					//read the bound config into a report obect
					IxvivikReportConfig BoundConfig = null;
					try
					{
						BoundConfig = (IxvivikReportConfig)XmlHelper.ReadXml(ConfigBindContent, typeof(IxvivikReportConfig));
					}
					catch (Exception e)
					{
						throw new Exception("Unable to read ReportConfigFile: " + e.Message + ": ");
					}

					DatabaseInterface dbi = GetDatabaseInterface(BoundConfig.DataSourceType);
					if (dbi == null)
					{
						throw new Exception("Unknown database source: " + BoundConfig.DataSourceType);
					}
					DataSet ds = new DataSet();
					foreach (DataStatement stmt in BoundConfig.DataStatements)
					{
						DataSet dataset = null;

						if (!string.IsNullOrEmpty(stmt.Statement))
						{
							dataset = dbi.ExecuteDataset(BoundConfig.DataSourceConnection,
								60000, CommandType.Text, stmt.Statement, null);
						}
						if (dataset == null || (dataset != null && dataset.Tables.Count == 0))
						{
							if (!string.IsNullOrEmpty(stmt.AltResult))
							{
								dataset = new DataSet();
								dataset.ReadXml(new StringReader(stmt.AltResult));
							}
						}
					
						if (dataset != null && dataset.Tables.Count > 0 && dataset.Tables[0] != null)
						{
							ds.Tables.Add(dataset.Tables[0].Copy());
							ds.Tables[ds.Tables.Count - 1].TableName = stmt.Name;
						}
					}

					try
					{
						DataSource = ExpandXmlFields(ds);
					}
					catch (Exception e)
					{
						//this should never happen - if it does it means that the datasource xml fields are likely
						//to be malformed
						log.Warn("Unable to read xml from field: ", e);
						DataSource = ds;
					}
				}
				catch (Exception e)
				{
					throw new Exception("Unable to configure report bind: " + e.Message);
				}
			}
		}

		//field may contain XML - this generates a DS with elements - 
		protected DataSet ExpandXmlFields(DataSet ds)
		{
			DataSet dsCopy = ds.Copy();
			string FullXml = dsCopy.GetXml();
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(FullXml);
			ProcessNode(xmlDoc, xmlDoc);
			
			//create recordset from xml
			DataSet newDataset = new DataSet();
			using (XmlNodeReader nr = new XmlNodeReader(xmlDoc))
			{
				newDataset.ReadXml(nr);
			}

			//with a three table structure we get nulls for table 1 & 2, so copy table(s1-n)
			//back from old ds to new, overwriting new
			newDataset.Clear();
			foreach (DataTable dt in ds.Tables)
			{
				foreach (DataColumn dc in dt.Columns)
				{
					DataTable oldDT = dsCopy.Tables[dt.TableName];
					DataColumn oldDC = oldDT.Columns[dc.ColumnName];

					DataTable newDT = newDataset.Tables[dt.TableName];
					DataColumn newDC = newDT.Columns[dc.ColumnName];

					oldDT.Columns.Remove(oldDC);
					if (newDC != null) newDT.Columns.Remove(newDC);

					newDT.Columns.Add(oldDC);
				}
			}

			//to be sure we reread again from xml
			using (XmlNodeReader nr = new XmlNodeReader(xmlDoc))
			{
				newDataset.ReadXml(nr);
			}

			return newDataset;
		}

		protected void ProcessNode(XmlDocument document, XmlNode node)
		{
			if (node.Name.EndsWith("_Text"))
			{
				//text will have already been encoded on serialisation - so we can have an XML string here
				//now replace this node with the correct xml - an XmlDocumentFragment
				//the hack here is to put the whole node in the parent since we can't put it in a table (without overwriting the last value)

				XmlDocumentFragment newNode = document.CreateDocumentFragment();
				newNode.InnerXml = node.InnerText;
				node.ParentNode.ReplaceChild(newNode, node);
			}
			else
			{
				if (node.HasChildNodes)
				{
					// A copy of the list, since expanding a child replaces it among its siblings.
					foreach (XmlNode childNode in new List<XmlNode>(node.ChildNodes.Cast<XmlNode>()))
					{
						ProcessNode(document, childNode);
					}
				}
			}
		}

		//return list of all fields that will need to be bound to when running report
		public IList<string> GetBindFields()
		{
			return MergerHelper.GetMergeNames(ConfigContent);
		}

		public XtraReport CreateReport(List<object> BindData)
		{
			XtraReport report = null;
			try
			{
				report = XtraReport.FromStream(new MemoryStream(UTF8Encoding.UTF8.GetBytes(ReportContent)), true);
				Bind(BindData);

				report.DataSource = this.DataSource;
				report.CreateDocument();
			}
			catch (Exception e)
			{
				throw new Exception("Unable to create report: " + e.Message);
			}
			return report;
		}

		protected DatabaseInterface GetDatabaseInterface(string DataSourceType)
		{
			if (DataSourceType.ToUpper().CompareTo("SQLSERVER") == 0)
			{
				return new SqlServerInterface();
			}
			else if (DataSourceType.ToUpper().CompareTo("MYSQL") == 0)
			{
				return new MySqlInterface();
			}
			else if (DataSourceType.ToUpper().CompareTo("ODBC") == 0)
			{
				return new OdbcInterface();
			}
			else
			{
				return null;
			}
		}

	}

	//-----------------------------------------------------------------
	public class IxvivikReportConfig
	{
		public string Name;
		public string DisplayName;
		public string Description;
		public string DataSourceType;		
		public string DataSourceConnection;
		public List<DataStatement> DataStatements;

		static IxvivikReportConfig()
		{
			ElmeRiaLib.CheckLicense();
		}
	}

	public class DataStatement
	{
		public string Name;
		public string Statement;
		public string AltResult;
	}

	public class ElmeRiaLib
	{
		private static LicenseObject licenseObject;

		public static bool VerifyLicense(string Key)
		{
			licenseObject = LicenseObject.VerifyLicense(Key, Assembly.GetCallingAssembly());
			return true;
		}

		public static string GetVersion()
		{
			return Assembly.GetAssembly(typeof(ElmeRiaLib)).GetName().Version.ToString();
		}

		internal static bool CheckLicense()
		{
			if (licenseObject == null)
			{
				throw new Exception("Invalid License");
			}
			return licenseObject.VerifyDetails();
		}
	}
}
