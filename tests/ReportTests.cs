using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DevExpress.XtraReports.UI;
using ElmeRia;
using Ixvivik.IxvivikCommon.FileSystemHelper;
using MySqlConnector;
using Xunit;

namespace Tests
{
    public class ReportTests
    {
        /// <summary>
        /// Each report config carries this string, and the report opens the database itself.
        /// </summary>
        private const string Connection = "Server=127.0.0.1;Database=apptracker_reports;User ID=apptracker;Password=apptracker";
        /// <summary>
        /// The database is built once per run, on the first use of Value, so tests that never bind
        /// need no server. CREATE OR REPLACE TABLE empties Beds each run, so it always holds the
        /// same three rows. Only Bed 2 has XML in its _Text columns.
        /// </summary>
        private static readonly Lazy<bool> Database = new Lazy<bool>(() =>
        {
            using (MySqlConnection connection = new MySqlConnection("Server=127.0.0.1;User ID=apptracker;Password=apptracker"))
            using (MySqlCommand command = new MySqlCommand(
                "CREATE DATABASE IF NOT EXISTS apptracker_reports; USE apptracker_reports; " +
                "CREATE OR REPLACE TABLE Beds (Bed VARCHAR(20), Minutes INT, Notes_Text TEXT, Towels_Text TEXT); " +
                "INSERT INTO Beds VALUES ('Bed 1', 10, NULL, NULL), ('Bed 2', 20, '<Note><Text>Own goggles</Text></Note>', '<Towel><Size>Large</Size></Towel>'), ('Bed 3', 30, NULL, NULL);", connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
            return true;
        });

        public ReportTests()
        {
            // This runs before each test, so the library's licence is in place before any
            // IxvivikReport is made.
            LicenseTestHelper.BeginBehindLicence(typeof(ElmeRiaLib));
        }

        private static string Config(string type, string statements)
        {
            // The Description holds its own merge field, {{MinMinutes}}.
            return "<IxvivikReportConfig><Name>Beds</Name><Description>At least {{MinMinutes}} minutes</Description>" +
                "<DataSourceType>" + type + "</DataSourceType><DataSourceConnection>" + Connection + "</DataSourceConnection>" +
                "<DataStatements>" + statements + "</DataStatements></IxvivikReportConfig>";
        }

        private static string Statement(string name, string sql, string altResult = "")
        {
            // CDATA keeps the alternative result's XML as text inside the config instead of as
            // elements of it.
            return "<DataStatement><Name>" + name + "</Name><Statement>" + sql + "</Statement><AltResult><![CDATA[" + altResult + "]]></AltResult></DataStatement>";
        }

        private static string Package(string config)
        {
            // A random name gives each package its own file.
            string file = Path.Combine(Path.GetTempPath(), "report" + Path.GetRandomFileName() + ".zip");
            ZipHelper.CreateZipFile(file);
            // A null config builds a package with no Report.config, for the open-failure test.
            if (config != null)
                ZipHelper.AddFileContent(file, "Report.config", config);
            ZipHelper.AddFileContent(file, "DataDef.xml", "<DataDef/>");
            ZipHelper.AddFileContent(file, "Report.repx", "<XtraReportsLayoutSerializer Name=\"Beds\"/>");
            return file;
        }

        private static IxvivikReport Bound(string type, string statement, object bindData)
        {
            // Value is read first so the table exists before Bind runs the statement.
            Assert.True(Database.Value);
            IxvivikReport report = new IxvivikReport(Package(Config(type, statement)));
            report.Bind(new List<object> { bindData });
            return report;
        }

        private static object[] Column(DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().Select(r => r[column]).ToArray();
        }

        [Fact]
        public void GetBindFieldsListsEachMergeFieldOnce()
        {
            // The > is written as &gt; because the statement sits inside XML.
            IxvivikReport report = new IxvivikReport(Package(Config("MYSQL",
                Statement("Beds", "SELECT Bed FROM Beds WHERE Minutes &gt;= {{MinMinutes}}", "<Rows><Salon><Name>{{SalonName}}</Name></Salon></Rows>"))));
            Assert.Equal("Beds", report.Config.Name);
            // MinMinutes appears in both the Description and the statement, yet it is listed once.
            // Fields from the AltResult are listed too.
            Assert.Equal(new[] { "MinMinutes", "SalonName" }, report.GetBindFields());
        }

        [Fact]
        public void BindReadsTheAltResultWhenTheStatementIsEmpty()
        {
            // An empty statement makes Bind read rows from the merged AltResult.
            IxvivikReport report = Bound("MYSQL", Statement("Venue", "", "<Rows><Salon><Name>{{SalonName}}</Name></Salon></Rows>"), new { SalonName = "Sunny" });
            Assert.Equal(new object[] { "Sunny" }, Column(report.DataSource.Tables["Venue"], "Name"));
        }

        [Fact]
        public void BindExpandsTheXmlOfEachTextColumn()
        {
            // Each _Text column's XML becomes a table named after its root element: Note and
            // Towel.
            IxvivikReport report = Bound("MYSQL", Statement("Beds", "SELECT Bed, Notes_Text, Towels_Text FROM Beds WHERE Bed = '{{Bed}}'"), new { Bed = "Bed 2" });
            Assert.Equal(new object[] { "Bed 2" }, Column(report.DataSource.Tables["Beds"], "Bed"));
            Assert.Equal(new object[] { "Own goggles" }, Column(report.DataSource.Tables["Note"], "Text"));
            Assert.Equal(new object[] { "Large" }, Column(report.DataSource.Tables["Towel"], "Size"));
        }

        [Fact]
        public void SaveReportAsThenReopenGivesTheSameContent()
        {
            IxvivikReport report = new IxvivikReport(Package(Config("MYSQL", Statement("Beds", "SELECT Bed FROM Beds"))));
            string copy = Path.Combine(Path.GetTempPath(), "report" + Path.GetRandomFileName() + ".zip");
            // After SaveReportAs, SaveReport writes to the new path. The reopened copy therefore
            // shows the renamed config.
            report.SaveReportAs(copy);
            report.ConfigContent = report.ConfigContent.Replace("<Name>Beds</Name>", "<Name>Sessions</Name>");
            report.SaveReport();

            IxvivikReport reopened;
            // Another reader has the file open.
            using (File.OpenRead(copy))
                reopened = new IxvivikReport(copy);
            Assert.Equal("Sessions", reopened.Config.Name);
            Assert.Equal(new[] { report.ConfigContent, report.DataDefContent, report.ReportContent },
                new[] { reopened.ConfigContent, reopened.DataDefContent, reopened.ReportContent });
        }

        [Fact]
        public void OpenAndBindFailWithTheirMessages()
        {
            Assert.Equal("ReportConfigFile [Report.Config] not found in input stream",
                Assert.Throws<Exception>(() => new IxvivikReport(Package(null))).Message);
            // ORACLE is not a supported source, and Bind wraps the message.
            Assert.Equal("Unable to configure report bind: Unknown database source: ORACLE",
                Assert.Throws<Exception>(() => Bound("ORACLE", Statement("Beds", "SELECT Bed FROM Beds"), new object())).Message);
        }

        [Fact]
        public void CreateReportHandsTheBoundDataToTheReport()
        {
            Assert.True(Database.Value);
            // MinMinutes = 30 leaves only Bed 3.
            IxvivikReport report = new IxvivikReport(Package(Config("MYSQL", Statement("Beds", "SELECT Bed, '{{Unknown}}' AS Remark FROM Beds WHERE Minutes &gt;= {{MinMinutes}}"))));
            XtraReport xtraReport = report.CreateReport(new List<object> { new { MinMinutes = 30 } });
            Assert.Same(report.DataSource, xtraReport.DataSource);
            Assert.Equal(new object[] { "Bed 3" }, Column(((DataSet)xtraReport.DataSource).Tables["Beds"], "Bed"));
            // A field that the bound data lacks stays as it is.
            Assert.Equal(new object[] { "{{Unknown}}" }, Column(((DataSet)xtraReport.DataSource).Tables["Beds"], "Remark"));
        }
    }
}
