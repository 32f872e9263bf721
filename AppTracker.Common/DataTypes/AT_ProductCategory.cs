/*
 * Holds a category row. Top-level categories have a null ParentCategory, and CategoryType is
 * stored by name, which is how GetFixedProductCategoryByCodeAndType matches "HardCoded".
 */
using System;

namespace AppTracker.Common.DataTypes
{
    public enum ProductCategoryType
    {
        Custom,
        HardCoded
    }

    public class AT_ProductCategory
    {
        public string CategoryID;
        public string ParentCategory;
        public string CategoryCode;
        public string Description;
        public bool Bookable;
        public string BookingType;
        public ProductCategoryType CategoryType;
        public string UserID;
        public bool IsMultiSiteShared;
        public DateTime EntryDate;
        public DateTime UpdatedDate;
    }
}
