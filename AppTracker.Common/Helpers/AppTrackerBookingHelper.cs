using System.Collections.Generic;
using AppTracker.Common.DataTypes;

namespace AppTracker.Common.Helpers
{
    public static class AppTrackerBookingHelper
    {
        /// <summary>
        /// Saves a booking for the customer, made by the user, with its service transactions;
        /// returns the booking's ID.
        /// </summary>
        public static string MakeNewBooking(AT_Booking booking, AT_Customer customer, List<AT_BookingServiceTransaction> serviceTransactions, AT_User user)
        {
            booking.CustomerID = customer.CustomerID;
            booking.UserID = user.UserID;
            booking.BookingID = AppTrackerDatabaseHelper.Instance.InsertBooking(booking);
            foreach (AT_BookingServiceTransaction serviceTransaction in serviceTransactions)
            {
                serviceTransaction.BookingID = booking.BookingID;
                serviceTransaction.CustomerID = customer.CustomerID;
                AppTrackerDatabaseHelper.Instance.InsertBookingServiceTransaction(serviceTransaction);
            }
            return booking.BookingID;
        }
    }
}
