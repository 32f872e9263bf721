/*
 * Reads and writes the sales and booking tables through ExecuteTable, with values passed as SQL
 * parameters. Reads go through ReadObjects, which builds one object per result row, or through
 * ReadValue for a single column. Inserts go through InsertObject, which writes the item's own row
 * first and then its settings objects. Their SaveConfig calls back into SaveObjectConfig on the
 * shared Instance, so Instance must be set before inserting an item that has settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using AppTracker.Common.DataTypes;

namespace AppTracker.Common
{
    /// <summary>
    /// Products, categories, customers, bookable items, bookings and sales. A row's columns are
    /// named after the public fields of its data type, and new rows get a Guid as their ID.
    /// </summary>
    public partial class AppTrackerDatabaseHelper
    {
        public string GetSupplierIDBySupplierCode(string supplierCode)
        {
            // Gives the first column of the first row: null when no supplier has the code, and the
            // first returned match when several do.
            return ReadValue("SELECT SupplierID FROM AT_Supplier WHERE SupplierCode = @Value", supplierCode);
        }

        /// <summary>The product with this item code, or null when there is none.</summary>
        public string GetProductIDByItemCode(string itemCode)
        {
            return ReadValue("SELECT ProductID FROM AT_Product WHERE ItemCode = @Value", itemCode);
        }

        /// <summary>
        /// A hard-coded category by its code and whether it is bookable (e.g. "PROD", false), the
        /// top-level one first; null when there is none.
        /// </summary>
        public AT_ProductCategory GetFixedProductCategoryByCodeAndType(string categoryCode, bool bookable)
        {
            // IS NOT NULL yields 0 for a category without a parent, so top-level rows sort first,
            // then by description. LIMIT 1 keeps one row, and FirstOrDefault turns no rows into
            // null. The type is compared by its enum name, "HardCoded", the form InsertObject
            // stores.
            return ReadObjects<AT_ProductCategory>("SELECT * FROM AT_ProductCategory WHERE CategoryCode = @Code AND Bookable = @Bookable AND CategoryType = @Type " +
                "ORDER BY ParentCategory IS NOT NULL, Description LIMIT 1",
                new Dictionary<string, object> { { "@Code", categoryCode }, { "@Bookable", bookable }, { "@Type", ProductCategoryType.HardCoded.ToString() } }).FirstOrDefault();
        }

        /// <summary>The categories, the top-level (fixed) ones first.</summary>
        public List<AT_ProductCategory> GetProductCategories()
        {
            return ReadObjects<AT_ProductCategory>("SELECT * FROM AT_ProductCategory ORDER BY ParentCategory IS NOT NULL, Description", null);
        }

        public List<AT_Product> GetProductsByProductType(ProductType productType)
        {
            // Deleted products are left out, and the type is matched by its name, e.g. "Minutes".
            return ReadObjects<AT_Product>("SELECT * FROM AT_Product WHERE ProductTypeValue = @Type AND NOT Deleted ORDER BY Description",
                new Dictionary<string, object> { { "@Type", productType.ToString() } });
        }

        public AT_Product GetProduct(string productID)
        {
            return ReadObjects<AT_Product>("SELECT * FROM AT_Product WHERE ProductID = @ID", new Dictionary<string, object> { { "@ID", productID } }).FirstOrDefault();
        }

        public AT_Customer GetCustomer(string customerID)
        {
            return ReadObjects<AT_Customer>("SELECT * FROM AT_Customer WHERE CustomerID = @ID", new Dictionary<string, object> { { "@ID", customerID } }).FirstOrDefault();
        }

        /// <summary>Inserts the product and its settings and sets its ProductID.</summary>
        public string InsertProduct(AT_Product product)
        {
            // The returned ID is the Guid already written into product.ProductID before its
            // settings were saved.
            return InsertObject("AT_Product", "ProductID", product);
        }

        public string InsertProductCategory(AT_ProductCategory category)
        {
            return InsertObject("AT_ProductCategory", "CategoryID", category);
        }

        public string InsertCustomer(AT_Customer customer)
        {
            return InsertObject("AT_Customer", "CustomerID", customer);
        }

        public string InsertBookableItem(AT_BookableItem bookableItem)
        {
            return InsertObject("AT_BookableItem", "BookableID", bookableItem);
        }

        public string InsertBooking(AT_Booking booking)
        {
            return InsertObject("AT_Booking", "BookingID", booking);
        }

        public string InsertTransaction(AT_Transaction transaction)
        {
            return InsertObject("AT_Transaction", "TransactionID", transaction);
        }

        public string InsertBookingServiceTransaction(AT_BookingServiceTransaction serviceTransaction)
        {
            return InsertObject("AT_BookingServiceTransaction", "ServiceTransactionID", serviceTransaction);
        }

        public string InsertPayment(string customerID, PaymentType paymentType, double amount, double amountTendered, double changeGiven, string paymentReference, string userID)
        {
            // The ID is made here because this row is built by hand rather than by InsertObject.
            string paymentID = Guid.NewGuid().ToString();
            // PaymentType is stored by its name, and PaymentDate comes from the database server's
            // clock through NOW().
            ExecuteTable("INSERT INTO AT_Payment (PaymentID, CustomerID, PaymentType, Amount, AmountTendered, ChangeGiven, PaymentReference, UserID, PaymentDate) " +
                "VALUES (@PaymentID, @CustomerID, @PaymentType, @Amount, @AmountTendered, @ChangeGiven, @PaymentReference, @UserID, NOW())",
                new Dictionary<string, object> { { "@PaymentID", paymentID }, { "@CustomerID", customerID }, { "@PaymentType", paymentType.ToString() }, { "@Amount", amount },
                    { "@AmountTendered", amountTendered }, { "@ChangeGiven", changeGiven }, { "@PaymentReference", paymentReference }, { "@UserID", userID } });
            return paymentID;
        }

        /// <summary>Stores one settings object (XML) of a product, customer or bookable item, replacing the one of the same type.</summary>
        public void SaveObjectConfig(string ownerID, string configType, string configXml)
        {
            // REPLACE INTO removes a row that clashes on a unique key before inserting, which is
            // how an earlier setting gets replaced.
            ExecuteTable("REPLACE INTO AT_ObjectConfig (OwnerID, ConfigType, ConfigXml) VALUES (@OwnerID, @ConfigType, @ConfigXml)",
                new Dictionary<string, object> { { "@OwnerID", ownerID }, { "@ConfigType", configType }, { "@ConfigXml", configXml } });
        }

        private string ReadValue(string sql, string value)
        {
            DataTable table = ExecuteTable(sql, new Dictionary<string, object> { { "@Value", value } });
            // A NULL value becomes "" through DBNull.ToString(), so null is returned only when
            // there is no row.
            return table.Rows.Count == 0 ? null : table.Rows[0][0].ToString();
        }

        /// <summary>
        /// Inserts the item's public fields as a row, under a new ID that it also sets on the item,
        /// then saves its settings.
        /// </summary>
        private string InsertObject(string table, string idField, object item)
        {
            // The ID goes into the item before anything is written, because the item's
            // AT_ObjectConfig reads its owner ID through a lambda over this field when SaveConfig
            // runs. idField must name a public field; otherwise GetField gives null and SetValue
            // throws.
            string id = Guid.NewGuid().ToString();
            item.GetType().GetField(idField).SetValue(item, id);
            FieldInfo[] fields = item.GetType().GetFields();
            // Settings fields are not columns; every other public field, the ID included, is.
            FieldInfo[] columns = fields.Where(f => f.FieldType != typeof(AT_ObjectConfig)).ToArray();
            // Table and column names go into the SQL text, while values go in as parameters named
            // after their fields, e.g. Description as @Description. Enum and char values are sent
            // as strings, so ProductTypeValue is stored as "Retail" and TransType 'C' as "C".
            ExecuteTable("INSERT INTO " + table + " (" + string.Join(", ", columns.Select(f => f.Name)) + ") VALUES (" + string.Join(", ", columns.Select(f => "@" + f.Name)) + ")",
                columns.ToDictionary(f => "@" + f.Name, f => f.FieldType.IsEnum || f.FieldType == typeof(char) ? f.GetValue(item).ToString() : f.GetValue(item)));
            // Except leaves only the settings fields. Saving them after the row puts their XML
            // under the new ID.
            foreach (FieldInfo config in fields.Except(columns))
                ((AT_ObjectConfig)config.GetValue(item)).SaveConfig();
            return id;
        }

        private List<T> ReadObjects<T>(string sql, Dictionary<string, object> parameters) where T : new()
        {
            List<T> items = new List<T>();
            foreach (DataRow row in ExecuteTable(sql, parameters).Rows)
            {
                T item = new T();
                // Only fields with a same-named, non-NULL column are set; the rest keep what new
                // T() gave them. Enums are parsed back from their names, and other values go
                // through Convert.ChangeType, e.g. a stored "C" becomes the char 'C'.
                foreach (FieldInfo field in typeof(T).GetFields().Where(f => row.Table.Columns.Contains(f.Name) && row[f.Name] != DBNull.Value))
                    field.SetValue(item, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, row[field.Name].ToString()) : Convert.ChangeType(row[field.Name], field.FieldType));
                items.Add(item);
            }
            return items;
        }
    }
}
