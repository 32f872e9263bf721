/*
 * Holds the booking row and the service-unit row that goes with it, plus the enums they use. The
 * database helper's InsertObject writes these rows field by field, storing enum values by name and
 * the char TransType as a one-letter string.
 */
using System;

namespace AppTracker.Common.DataTypes
{
    public enum BookingStatus
    {
        Confirmed
    }

    public enum PaymentStatus
    {
        NotPaid
    }

    public enum BookingServiceTransStatus
    {
        New,
        ApplyToAccount
    }

    public class AT_Booking
    {
        /// <summary>
        /// Filled with a new Guid by InsertBooking, and MakeNewBooking copies it onto each service
        /// transaction.
        /// </summary>
        public string BookingID;
        public string CustomerID;
        public string ProductID;
        public string BookableID;
        public string BookingType;
        public int Duration;
        public DateTime BookingDate;
        public string BookingSource;
        public PaymentStatus PaidStatus;
        public BookingStatus Status;
        public string SmsID;
        public string EmailID;
        public string UserID;
    }

    /// <summary>
    /// Units (minutes or sessions) of a service that a customer bought and used: from a purchase
    /// (ProductTransactionID) or a booking (BookingID).
    /// </summary>
    public class AT_BookingServiceTransaction
    {
        public string ServiceTransactionID;
        public string BookingID;
        public string ProductTransactionID;
        public string CustomerID;
        public string ProductID;
        public string BookableID;
        public string BookingType;
        public int ItemType;
        /// <summary>
        /// PurchaseProducts writes 'C' here for units that a purchase adds.
        /// </summary>
        public char TransType;
        public BookingServiceTransStatus TransStatus;
        public string Description;
        public int QuantityPurchased;
        public int QuantityUsed;
        public DateTime ExpiryDate;
        public bool IsMultiSiteShared;
    }
}
