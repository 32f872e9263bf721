/*
 * A plain property bag with no checks; its eight properties share names with
 * ClientRequestCustomer, so a registration can copy them one to one.
 */
namespace Ixvivik.ApplicationServicesClientHelper.DataTypes
{
    /// <summary>
    /// The customer registering the application.
    /// </summary>
    public class CustomerInformation
    {
        public string Address { get; set; }
        public string CompanyName { get; set; }
        public string ContactName { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Postcode { get; set; }
        public string HardwareName { get; set; }
    }
}
