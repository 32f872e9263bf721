/*
 * Runs the three import pages against sample exports in Data/ and checks the database rows they
 * leave. Each test builds a page, fills its file boxes through ChooseFile, runs Load and Import
 * through LoadAndImport while UtilitiesTests.Show holds the page, then queries with Rows and reads
 * failed rows from ErrorFile. The constructor sets en-GB and removes any old error file, and
 * Dispose puts the thread's culture back after every test.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AppTracker.Common;
using AppTracker.Common.DataTypes;
using AppTrackerUtilities.Controls;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Import, Import Customers and Import Products pages on the sample exports in Data/: the
    /// files are put in as their choosers put them, then Load and Import are clicked.
    /// </summary>
    [Collection(UtilitiesFixture.Collection)]
    public class ImportTests : IDisposable
    {
        /// <summary>Where the pages write failed rows: on Linux a file of this name in the working folder.</summary>
        private const string ErrorFile = @"\Temp\AppTrackerImportErrors.txt";
        /// <summary>
        /// The Data folder beside the test binaries.
        /// </summary>
        private static readonly string SampleFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
        /// <summary>
        /// Kept per instance so Dispose can restore it.
        /// </summary>
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;

        public ImportTests()
        {
            // The exports' dates are in UK format, as the program reads them under LANG=en_GB.UTF-8.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            // File.Delete does nothing when the file is missing; deleting first means ErrorRecords
            // sees only this test's failures.
            File.Delete(ErrorFile);
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _culture;
        }

        private static void ChooseFile(Control page, string textBox, string file)
        {
            UtilitiesTests.Find<TextBox>(page, textBox).Text = Path.Combine(SampleFolder, file);
            // Load is enabled by hand, as picking a file in the chooser would.
            UtilitiesTests.Find<Button>(page, "cmdLoad").Enabled = true;
        }

        /// <summary>Import is clicked once more while the import runs (it lets clicks through between rows).</summary>
        private static void LoadAndImport(Control page)
        {
            UtilitiesTests.Click(UtilitiesTests.Find<Button>(page, "cmdLoad"), DialogResult.OK);
            Button import = UtilitiesTests.Find<Button>(page, "cmdImport");
            // BeginInvoke queues the second click to run when the page next handles messages,
            // which is while the first import runs.
            page.BeginInvoke(new Action(import.PerformClick));
            UtilitiesTests.Click(import, DialogResult.OK);
        }

        /// <summary>The rows of a query, each as its cells joined by "|".</summary>
        private static string[] Rows(string sql)
        {
            // For example a row LOT1, Lotions, Products becomes "LOT1|Lotions|Products"; a
            // database null comes out as an empty cell.
            return UtilitiesFixture.Sql(sql).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray();
        }

        private static string[] ErrorRecords()
        {
            // ReadAllLines throws when no error file was written, so a test calling this fails
            // unless some row failed.
            return File.ReadAllLines(ErrorFile);
        }

        [Fact]
        public void ImportPageImportsAFolderWithItsLinksAndSkipsABadRow()
        {
            ctrImport page = new ctrImport();
            using (UtilitiesTests.Show(page))
            {
                ChooseFile(page, "txtImportDirectory", "Import");
                // The private CheckCSVFilesAvailable is run by reflection once the folder is set,
                // as choosing the folder would.
                typeof(ctrImport).GetMethod("CheckCSVFilesAvailable", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, null);
                LoadAndImport(page);
                // Import again needs a Load first.
                UtilitiesTests.Click(UtilitiesTests.Find<Button>(page, "cmdImport"), DialogResult.OK);
            }

            // LOT2 is queried but has no row, so it was not imported; each product shows with its
            // category and that category's parent.
            Assert.Equal(new[] { "LOT1|Lotions|Products", "MIN60|Sunbed Courses|Bookable Products", "SES10|Sunbed Courses|Bookable Products" },
                Rows("SELECT p.ItemCode, c.Description, f.Description FROM AT_Product p JOIN AT_ProductCategory c ON c.CategoryID = p.CategoryID " +
                     "JOIN AT_ProductCategory f ON f.CategoryID = c.ParentCategory WHERE p.ItemCode IN ('LOT1', 'LOT2', 'SES10', 'MIN60') ORDER BY p.ItemCode"));
            // Exactly two lines, each in double quotes: a header and the one failed row, despite
            // the extra Import clicks.
            Assert.Equal(new[] { "\"Errors\"", "\"3: Import product (Broken Price ) Error: Input string was not in a correct format.\"" }, ErrorRecords());

            // Both rows of booking K1 make one booking; each row is a service of it.
            Assert.Equal(new[] { "Smith|24/12/2024 10:00:00|Sunbed 1|SES10 MIN60", "Jones|27/12/2024 15:30:00|Sunbed 1|SES10" },
                Rows("SELECT c.Surname, b.BookingDate, i.Description, (SELECT GROUP_CONCAT(p.ItemCode ORDER BY p.Duration SEPARATOR ' ') FROM AT_BookingServiceTransaction s " +
                     "JOIN AT_Product p ON p.ProductID = s.ProductID WHERE s.BookingID = b.BookingID AND s.BookableID = b.BookableID AND s.CustomerID = b.CustomerID) " +
                     "FROM AT_Booking b JOIN AT_Customer c ON c.CustomerID = b.CustomerID JOIN AT_BookableItem i ON i.BookableID = b.BookableID ORDER BY b.BookingDate"));
            // Single requires exactly one timer config on a bookable item, and it names timer 3.
            Assert.Contains("<TimerId>3</TimerId>", Rows("SELECT ConfigXml FROM AT_ObjectConfig o JOIN AT_BookableItem i ON i.BookableID = o.OwnerID WHERE o.ConfigType = 'BookableItemTimerConfig'").Single());
            // Smith's customer config must exist once and hold skin type III.
            Assert.Contains("<SkinType>III</SkinType>", Rows("SELECT ConfigXml FROM AT_ObjectConfig o JOIN AT_Customer c ON c.CustomerID = o.OwnerID WHERE c.Surname = 'Smith'").Single());

            // The purchase: 10 sessions with 3 left; the initial minutes: a purchase of 45 of the product with that item code.
            Assert.Equal(new[] { "MIN60|60 Minutes x45|Remaining|45|0", "SES10|INITIAL IMPORT - Course of 10 sessions, any bed|Remaining|10|7" },
                Rows("SELECT p.ItemCode, t.Description, t.Status, s.QuantityPurchased, s.QuantityUsed FROM AT_Transaction t JOIN AT_Customer c ON c.CustomerID = t.CustomerID " +
                     "JOIN AT_Product p ON p.ProductID = t.ProductID JOIN AT_BookingServiceTransaction s ON s.ProductTransactionID = t.TransactionID WHERE c.Surname = 'Smith' ORDER BY p.ItemCode"));
        }

        [Fact]
        public void ImportProductsPageAddsProductsToTheirCategoriesAndSkipsABadCategoryAndProduct()
        {
            ctrImportProducts page = new ctrImportProducts();
            using (UtilitiesTests.Show(page))
            {
                ChooseFile(page, "txtImportCategoriesFile", "ImportProducts/Categories.csv");
                ChooseFile(page, "txtImportProductsFile", "ImportProducts/Products.csv");
                LoadAndImport(page);
            }

            // Of GEL1, GEL2 and SPRAY1 only two products came in, each under a Custom category
            // with its parent.
            Assert.Equal(new[] { "Cooling Gel|Gels|Products|Custom", "Full Body Spray|Spray Tans|Bookable Products|Custom" },
                Rows("SELECT p.Description, c.Description, f.Description, c.CategoryType FROM AT_Product p JOIN AT_ProductCategory c ON c.CategoryID = p.CategoryID " +
                     "JOIN AT_ProductCategory f ON f.CategoryID = c.ParentCategory WHERE p.ItemCode IN ('GEL1', 'GEL2', 'SPRAY1') ORDER BY p.ItemCode"));
            // GEL1's stock config records 12 in stock.
            Assert.Contains("<StockLevel>12</StockLevel>", Rows("SELECT ConfigXml FROM AT_ObjectConfig o JOIN AT_Product p ON p.ProductID = o.OwnerID WHERE p.ItemCode = 'GEL1' AND o.ConfigType = 'ProductStockConfig'").Single());
            string[] errors = ErrorRecords();
            // The first line is not checked; the category failure comes before the product
            // failure.
            Assert.Equal(3, errors.Length);
            Assert.StartsWith("\"Import category (Broken ) Error: ", errors[1]);
            Assert.StartsWith("\"Import product (Warming Gel ) Error: ", errors[2]);
        }

        [Fact]
        public void ImportCustomersPageBuysTheInitialMinutesAsTheChosenProducts()
        {
            // Two Minutes products are added first so the page's initial-minutes boxes can offer
            // them.
            foreach (string code in new[] { "CUSTMIN1", "CUSTMIN2" })
                AppTrackerDatabaseHelper.Instance.InsertProduct(new AT_Product { ItemCode = code, Description = "Minutes " + code, ProductTypeValue = ProductType.Minutes, RetailPrice = 10, ExpiryPeriod = "1Y" });

            ctrImportCustomers page = new ctrImportCustomers();
            using (UtilitiesTests.Show(page))
            {
                // Each box is set to the index of its product's description among its items.
                UtilitiesTests.Find<ComboBox>(page, "cboInitMins1").SelectedIndex = UtilitiesTests.Items(UtilitiesTests.Find<ComboBox>(page, "cboInitMins1")).ToList().IndexOf("Minutes CUSTMIN1");
                UtilitiesTests.Find<ComboBox>(page, "cboInitMins2").SelectedIndex = UtilitiesTests.Items(UtilitiesTests.Find<ComboBox>(page, "cboInitMins2")).ToList().IndexOf("Minutes CUSTMIN2");
                ChooseFile(page, "txtImportFile", "ImportCustomers/Customers.csv");
                LoadAndImport(page);
            }

            // Green is queried but not imported; the last line of the error file is its failure.
            Assert.Equal(new[] { "Brown", "White" }, Rows("SELECT Surname FROM AT_Customer WHERE Surname IN ('Brown', 'Green', 'White') ORDER BY Surname"));
            // Brown's initial minutes become two authorised cash purchases, 30 of the first
            // product and 15 of the second.
            Assert.Equal(new[] { "Minutes CUSTMIN1 x30|Authorised|Cash|30", "Minutes CUSTMIN2 x15|Authorised|Cash|15" },
                Rows("SELECT t.Description, t.Status, y.PaymentType, s.QuantityPurchased FROM AT_Transaction t JOIN AT_Customer c ON c.CustomerID = t.CustomerID " +
                     "JOIN AT_Payment y ON y.PaymentID = t.PaymentID JOIN AT_BookingServiceTransaction s ON s.ProductTransactionID = t.TransactionID WHERE c.Surname = 'Brown' ORDER BY t.Description"));
            Assert.StartsWith("\"Import Customer Ben Green (1002 ) Error: ", ErrorRecords().Last());
        }
    }
}
