namespace SOLNOZO.Model
{
    /// <summary>
    /// The purpose of this class is to add implementation to certain function in the UI space that has no
    /// actual logic to direct query Data. Using extension function for now... until the code is refactored to
    /// reflect the proper data flow.
    /// </summary>
    public static class ShopStatsExtension
    {
        public static BuildingStats.BuildingProductionType ToBuildingProductionType(this ShopStats.Currency currency)
        {
            switch (currency)
            {
                case ShopStats.Currency.Gold:
                    return BuildingStats.BuildingProductionType.Gold;
                case ShopStats.Currency.Beer:
                    return BuildingStats.BuildingProductionType.Beer;
                case ShopStats.Currency.Nectar:
                    return BuildingStats.BuildingProductionType.Nectar;
                default:
                    return BuildingStats.BuildingProductionType.Nothing;
            }
        }
    }
}
