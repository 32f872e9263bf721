using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DevExpress.XtraReports.UI;
using ElmeRia;

namespace Examples
{
    /// <summary>
    /// Runs the sample report package as a host does: licence, open the package, list its bind
    /// fields, create the report with bind values (minimum minutes, salon name), then print the
    /// tables and rows the report was given.
    /// </summary>
    static class ReportExample
    {
        public static int Run(string[] args)
        {
            try
            {
                ElmeRiaLib.VerifyLicense("YOUR_ELMERIA_LICENSE_KEY");
            }
            catch (Exception e)
            {
                Console.WriteLine("The report licence was refused: " + e.Message);
                return 1;
            }

            IxvivikReport package = new IxvivikReport(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleReport.zip"));
            Console.WriteLine("Bind fields: " + string.Join(", ", package.GetBindFields()));
            var values = new { MinMinutes = args.Length > 0 ? int.Parse(args[0]) : 0, SalonName = args.Length > 1 ? args[1] : "Sunny Salon" };
            XtraReport report = package.CreateReport(new List<object> { values });
            foreach (DataTable table in ((DataSet)report.DataSource).Tables)
            {
                Console.WriteLine(table.TableName + ": " + string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow row in table.Rows)
                    Console.WriteLine("  " + string.Join("\t", row.ItemArray));
            }
            return 0;
        }
    }
}
