using System;
using System.Collections.Generic;
using System.Linq;
using AppTracker.Common.Config;
using AppTracker.Common.DataTypes;

namespace AppTracker.Common.Helpers
{
    public static class AppTrackerPurchaseHelper
    {
        /// <summary>
        /// The expiry date of a product bought today. Its expiry period is a number and a unit,
        /// D(ays), W(eeks), M(onths) or Y(ears), e.g. "6M"; a blank period never expires.
        /// </summary>
        public static DateTime GetExpiryDate(string period)
        {
            if (string.IsNullOrEmpty(period))
                return DateTime.MaxValue;
            int count = int.Parse(period.Substring(0, period.Length - 1));
            switch (char.ToUpper(period[period.Length - 1]))
            {
                case 'D': return DateTime.Today.AddDays(count);
                case 'W': return DateTime.Today.AddDays(7 * count);
                case 'M': return DateTime.Today.AddMonths(count);
                case 'Y': return DateTime.Today.AddYears(count);
            }
            throw new FormatException("Unknown expiry period " + period);
        }

        /// <summary>
        /// Records a sale to a customer: a payment (unless the payment type is None) and each
        /// transaction with the given status. A product that is used up over time (minutes or
        /// sessions) also gets a service transaction holding the quantity bought, for the booking
        /// when one is given.
        /// </summary>
        public static void PurchaseProducts(List<AT_Transaction> transactions, AT_Booking booking, TransactionStatus status, AT_Customer customer, PaymentType paymentType,
                                            double amountTendered = 0, double changeGiven = 0, string paymentReference = null, AT_User user = null)
        {
            string userID = user == null ? AppTrackerDatabaseHelper.Instance.CurrentUserID : user.UserID;
            string paymentID = paymentType == PaymentType.None ? null :
                AppTrackerDatabaseHelper.Instance.InsertPayment(customer.CustomerID, paymentType, transactions.Sum(t => t.PurchaseTotal), amountTendered, changeGiven, paymentReference, userID);

            foreach (AT_Transaction transaction in transactions)
            {
                AT_Product product = AppTrackerDatabaseHelper.Instance.GetProduct(transaction.ProductID);
                transaction.CustomerID = customer.CustomerID;
                transaction.PaymentID = paymentID;
                transaction.Status = status;
                transaction.TransType = TransactionType.IncomeStandard;
                transaction.TransactionID = AppTrackerDatabaseHelper.Instance.InsertTransaction(transaction);

                if (product.ProductTypeValue == ProductType.Retail)
                    continue;
                AT_ProductCategory category = AppTrackerDatabaseHelper.Instance.GetProductCategories().FirstOrDefault(c => c.CategoryID == product.CategoryID);
                AppTrackerDatabaseHelper.Instance.InsertBookingServiceTransaction(new AT_BookingServiceTransaction
                {
                    BookingID = booking?.BookingID,
                    ProductTransactionID = transaction.TransactionID,
                    CustomerID = customer.CustomerID,
                    ProductID = product.ProductID,
                    BookingType = booking != null ? booking.BookingType : category?.BookingType,
                    ItemType = product.ItemType,
                    TransType = 'C',
                    TransStatus = BookingServiceTransStatus.New,
                    Description = transaction.Description,
                    QuantityPurchased = transaction.Quantity,
                    ExpiryDate = transaction.ExpiryDate,
                    IsMultiSiteShared = AppTrackerConfig.Config.ApplicationSiteConfig.MultiSiteConfig.DefaultShareServiceMinutes && product.IsMultiSiteShared
                });
            }
        }
    }
}
