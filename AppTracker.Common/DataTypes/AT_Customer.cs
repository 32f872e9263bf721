/*
 * Holds a customer as stored in AT_Customer, with its settings objects kept apart from the row in
 * Config.
 */
using System;

namespace AppTracker.Common.DataTypes
{
    public enum CustomerSource
    {
        Import
    }

    public class AT_Customer
    {
        public string CustomerID;
        public string Surname;
        public string Forename;
        public string Barcode;
        public string Address;
        public string Postcode;
        public string CountryCode;
        public DateTime DateOfBirth;
        public string Gender;
        public string Password;
        public string Notes;
        public string HomeTel;
        public string WorkTel;
        public string MobileTel;
        public string EmailAddress;
        public bool AllowEmailContact;
        public bool AllowSMSContact;
        public bool AgreementSigned;
        public int DefaultSiteID;
        public CustomerSource CustomerSource;
        public string CustomerSourceReference;
        public bool IsMultiSiteShared;
        public bool Deleted;
        public AT_ObjectConfig Config;

        public AT_Customer()
        {
            // The lambda reads CustomerID when SaveConfig runs, not now, so settings added before
            // insertion are saved under the ID that InsertObject assigns.
            Config = new AT_ObjectConfig(() => CustomerID);
        }
    }
}
