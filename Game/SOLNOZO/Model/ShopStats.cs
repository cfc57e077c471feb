/*
 * Parses shop entries from tab-separated text and provides shop-wide helpers built on them. Load
 * returns lists indexed by Category, which WorldStats serves back through GetShopStatsForCategory.
 * OrganizeOrder reads three of those lists on first use and caches an item-id ordering for the
 * rest of the run. GetPrice applies a protection discount to shield items only, and
 * GetBonusFreeResource turns player storage capacity into a rounded bonus for four shop ids. Beer,
 * gold and price values are held in IntProtected and SecureFloat wrappers and read through
 * accessors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SOLNOZO.Helpers;
using UnityEngine;

namespace SOLNOZO.Model
{
    public class ShopStats
    {
        public enum Category
        {
            Resources = 0,
            Defenses = 1,
            Army = 2,
            Currencies = 3,
            Shields = 4,
            Special = 5
        }

        public enum Currency
        {
            /// <summary>
            /// The value -1 keeps None outside the 0-based values; Load casts the parsed column
            /// straight to this enum without checking that the value is defined.
            /// </summary>
            None = -1,
            Gold = 0,
            Beer = 1,
            Gems = 2,
            Money = 3,
            Crowns = 4,
            Nectar = 5
        }

        /// <summary>
        /// Building types whose capacity bars the upgrade popup scales on their own.
        /// </summary>
        public static class StorageBuildingID
        {
            public const int MINE = BuildingStats.TYPE_GOLD_CONTAINER;
            public const int STORAGE_BUILDING = BuildingStats.TYPE_NECTAR_FACTORY;
            public const int NECTAR_DEPOSIT = BuildingStats.TYPE_NECTAR_CONTAINER;
        }

        public enum ItemType
        {
            Building = 0,
            Currency = 1,
            Shield = 2
        }

        private string name;
        private int shopId;
        private ItemType type;
        private Category category;

        private int imageId;
        private int itemId;

        private SOLNOZO.Helpers.IntProtected beerAmount = new SOLNOZO.Helpers.IntProtected(0);
        private SOLNOZO.Helpers.IntProtected goldAmount = new SOLNOZO.Helpers.IntProtected(0);

        private Currency priceCurrency;
        private DalviVan.SecureTypes.SecureFloat price;

        public const int ARMY_TEMPLATE_SHOP_ID = 60;
        public const int ARMY_TEMPLATES_PACK_SHOP_ID = 61;

        /// <summary>
        /// Set on the first read of OrganizeOrder and never rebuilt, so shop data loaded after that
        /// read is not reflected.
        /// </summary>
        private static Dictionary<int, int> organizeOrder;
        /// <summary>
        /// Maps an item id to its position in a sort order. Item ids 1 and 24 take positions 0 and
        /// 1; every item of the Resources, Defenses and Army lists follows in list order, so the
        /// first Resources item gets 2. Dictionary.Add throws on a repeated key, so no item id may
        /// occur twice across those lists or equal 1 or 24. WorldStats must already hold shop stats
        /// on first read.
        /// </summary>
        public static Dictionary<int, int> OrganizeOrder
        {
            get
            {
                if (organizeOrder == null)
                {
                    organizeOrder = new Dictionary<int, int>();
                    WorldStats worldStatsInst = WorldStats.GetInstance();
                    List<ShopStats>[] categories =
                    {
                        worldStatsInst.GetShopStatsForCategory(ShopStats.Category.Resources),
                        worldStatsInst.GetShopStatsForCategory(ShopStats.Category.Defenses),
                        worldStatsInst.GetShopStatsForCategory(ShopStats.Category.Army)
                    };
                    int i = 0;
                    organizeOrder.Add(1, i++);
                    organizeOrder.Add(24, i++);
                    foreach (List<ShopStats> category in categories)
                    {
                        foreach (ShopStats stats in category)
                        {
                            organizeOrder.Add(stats.GetItemID(), i++);
                        }
                    }
                }

                return organizeOrder;
            }
        }

        public string GetName()
        {
            return name;
        }

        public int GetShopId()
        {
            return shopId;
        }

        public ItemType GetType()
        {
            return type;
        }

        public Category GetCategory()
        {
            return category;
        }

        public int GetImageID()
        {
            return imageId;
        }

        public int GetItemID()
        {
            return itemId;
        }

        public ShopStats.Currency GetPriceCurrency()
        {
            return priceCurrency;
        }

        /// <summary>
        /// Only shield items are discounted: their stored price is multiplied by the factor
        /// EventData.GetDiscount returns for Discount_Protection, given eventData and original.
        /// Every other item type returns the stored price and ignores both arguments.
        /// </summary>
        public float GetPrice(EventData eventData = null, bool original = false)
        {
            if (type == ItemType.Shield)
            {
                return EventData.GetDiscount(EventData.Type.Discount_Protection, eventData, original) * (float)price;
            }

            return (float)price;
        }

        public int BeerAmount
        {
            get
            {
                return beerAmount.Get();
            }
            set
            {
                beerAmount.Set(value);
            }
        }

        public int GoldAmount
        {
            get
            {
                return goldAmount.Get();
            }
            set
            {
                goldAmount.Set(value);
            }
        }


        /// <summary>
        /// Fraction of storage capacity granted in GetBonusFreeResource, indexed in the order of
        /// shop ids 16, 17, 34, 37.
        /// </summary>
        private static readonly DalviVan.SecureTypes.SecureFloat[] freeResourceRatio =
        {
            (DalviVan.SecureTypes.SecureFloat)0.05f,
            (DalviVan.SecureTypes.SecureFloat)0.2f,
            (DalviVan.SecureTypes.SecureFloat)0.5f,
            (DalviVan.SecureTypes.SecureFloat)0.9f,
        };

        /// <summary>
        /// Returns 0 unless shopId is one of the four listed and currency is Gold or Beer.
        /// Otherwise it multiplies that id's ratio by the player's capacity for the currency,
        /// raises the result to at least 5000 and rounds it to the nearest thousand. Example: shop
        /// 34 with capacity 123456 gives 61728, then (61728 + 500) / 1000.0 = 62.228, truncated to
        /// 62, so 62000; shop 16 with capacity 30000 gives 1500, raised to 5000.
        /// </summary>
        public static int GetBonusFreeResource(Player player, Currency currency, int shopId)
        {
            if (shopId == 16 ||
                shopId == 17 ||
                shopId == 34 ||
                shopId == 37)
            {
                if (currency == ShopStats.Currency.Beer ||
                    currency == ShopStats.Currency.Gold)
                {
                    int storageResource = currency == ShopStats.Currency.Gold ? player.GetGoldCapacity() :
                        currency == ShopStats.Currency.Beer ? player.GetBeerCapacity() : 0;
                    float percentage;
                    switch (shopId)
                    {
                        case 16:
                            percentage = (float)freeResourceRatio[0];
                            break;
                        case 17:
                            percentage = (float)freeResourceRatio[1];
                            break;
                        case 34:
                            percentage = (float)freeResourceRatio[2];
                            break;
                        case 37:
                            percentage = (float)freeResourceRatio[3];
                            break;
                        default:
                            percentage = 0;
                            break;
                    }
                    int bonus = (int)(percentage * storageResource);
                    bonus = bonus >= 5000 ? bonus : 5000;
                    // Adding 500 before the truncating cast rounds halves up; because bonus is at
                    // least 5000 here, truncation never goes toward zero from a negative value.
                    return (int)((bonus + 500)/1000.0)*1000;
                }
            }

            return 0;
        }

        public static List<List<ShopStats>> LoadFromResource(string path)
        {
            // A missing or non-text asset leaves text null, so reading text.text throws
            // NullReferenceException.
            TextAsset text = Resources.Load(path) as TextAsset;
            return Load(text.text);
        }

        public static List<List<ShopStats>> Load(string data)
        {
            List<List<ShopStats>> statsCategories = new List<List<ShopStats>>(10);

            string[] lines = data.Split('\n');
            for (int i = (1); i < lines.Length; ++i)
            {
                string line = lines[i];
                string[] fields = line.Split('\t');

                if (fields != null && fields.Length > 7)
                {
                    ShopStats stats = new ShopStats();
                    int index = 0;

                    stats.name = fields[index++];
                    stats.shopId = int.Parse(fields[index++]);
                    stats.type = (ItemType)int.Parse(fields[index++]);
                    stats.category = (Category)int.Parse(fields[index++]);
                    stats.imageId = int.Parse(fields[index++]);
                    stats.itemId = int.Parse(fields[index++]);
                    stats.priceCurrency = (Currency)int.Parse(fields[index++]);
                    stats.price = (DalviVan.SecureTypes.SecureFloat)float.Parse(fields[index++], CultureInfo.InvariantCulture);

                    // New stats list
                    while (statsCategories.Count <= (int)stats.category)
                    {
                        // Adds empty lists until slot (int)category exists, so a category with no
                        // rows still has an empty slot; a first row in Army (2) creates slots 0, 1
                        // and 2. A negative category value would make the index below throw.
                        statsCategories.Add(new List<ShopStats>());
                    }

                    statsCategories[(int)stats.category].Add(stats);
                }
            }

            return statsCategories;
        }
    }
}
