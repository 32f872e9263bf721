using System.Drawing;

namespace Ixvivik.ApplicationServicesClientHelper.DataTypes
{
    /// <summary>
    /// What the licence dialog shows of the application.
    /// </summary>
    public class ApplicationGUIInformation
    {
        public string ApplicationSupportNumber { get; set; }
        public Image ApplicationImage { get; set; }
    }
}
