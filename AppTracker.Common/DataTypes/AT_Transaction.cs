/*
 * Holds a sale line and the enums it is recorded with. PurchaseProducts fills in its customer,
 * payment, status and type before the database helper inserts it, with enum values written by
 * name.
 */
using System;

namespace AppTracker.Common.DataTypes
{
    public enum TransactionStatus
    {
        Authorised,
        Remaining
    }

    public enum TransactionType
    {
        IncomeStandard
    }

    public enum PaymentType
    {
        /// <summary>
        /// With None, PurchaseProducts records no payment and leaves PaymentID null.
        /// </summary>
        None,
        Cash
    }

    /// <summary>One line of a sale: a product bought by a customer, with its amounts.</summary>
    public class AT_Transaction
    {
        public string TransactionID;
        public string CustomerID;
        public string ProductID;
        public string PaymentID;
        public string Description;
        public int Quantity;
        public double ProductTotal;
        public double DiscountAmount;
        public double PurchaseTotal;
        public double NetAmount;
        public double TaxAmount;
        public double TaxRate;
        public TransactionStatus Status;
        public TransactionType TransType;
        public DateTime ExpiryDate;
    }
}
