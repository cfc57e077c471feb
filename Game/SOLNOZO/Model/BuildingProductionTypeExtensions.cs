/*
 * Lets a production type convert itself to a currency, delegating to BuildingStats.CastToCurrency.
 */
namespace SOLNOZO.Model {
  public static class BuildingProductionTypeExtensions {
    public static ShopStats.Currency ToCurrency(this BuildingStats.BuildingProductionType productionType) {
      return BuildingStats.CastToCurrency(productionType);
    }
  }
}
