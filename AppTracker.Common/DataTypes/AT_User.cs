namespace AppTracker.Common.DataTypes
{
    /// <summary>A row of AT_User.</summary>
    public class AT_User
    {
        public string UserID;
    }
}
