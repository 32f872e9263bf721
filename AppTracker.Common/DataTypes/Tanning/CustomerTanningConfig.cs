namespace AppTracker.Common.DataTypes.Tanning
{
    /// <summary>Skin types I (burns easily) to VI.</summary>
    public enum CustomerSkinType
    {
        I = 1,
        II,
        III,
        IV,
        V,
        VI
    }

    public class CustomerTanningConfig
    {
        public CustomerSkinType SkinType;
    }
}
