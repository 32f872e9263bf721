/*
 * Holds a product row and its type, and the settings objects (tax rate, stock levels) that can be
 * added to its Config; those are saved as XML apart from the row.
 */
using System;

namespace AppTracker.Common.DataTypes
{
    public enum ProductType
    {
        Retail,
        Bookable,
        Minutes
    }

    public class AT_Product
    {
        public string ProductID;
        public string ItemCode;
        public string BarCode;
        public string CategoryID;
        public string SupplierID;
        public string UserID;
        public string Description;
        public ProductType ProductTypeValue;
        public int ItemType;
        public int Duration;
        public int PackQuantity;
        public double RetailPrice;
        public double TradePrice;
        /// <summary>
        /// A number and a unit letter such as "6M", which AppTrackerPurchaseHelper.GetExpiryDate
        /// turns into a date.
        /// </summary>
        public string ExpiryPeriod;
        public DateTime EntryDate;
        public DateTime UpdatedDate;
        public DateTime ValidDate;
        public DateTime ExpiryDate;
        public bool IsMultiSiteShared;
        public bool Deleted;
        public AT_ObjectConfig Config;

        public AT_Product()
        {
            Config = new AT_ObjectConfig(() => ProductID);
        }

        /// <summary>The product type named in an export ("Retail", "Bookable", "Minutes"); any other name throws.</summary>
        public static ProductType GetProductType(string name)
        {
            // The final true ignores case, so "minutes" gives Minutes. A string of digits is taken
            // as the underlying value, so "1" gives Bookable.
            return (ProductType)Enum.Parse(typeof(ProductType), name, true);
        }
    }

    public class ProductConfig
    {
        public double TaxRate;
    }

    public class ProductStockConfig
    {
        public bool MonitorStock;
        public int StockLevel;
        public int LowStockLevel;
        public int DefaultRestockQuantity;
    }
}
