/*
 * Data classes for part metadata and price guide values. BLBrickPriceInfo turns a PriceGuide into
 * four average prices, one each for new and used parts, sold and in stock; -1 marks a value that
 * can't be worked out. GetPrice picks one of them and can fall back to the other condition. Meta
 * info counts as stale after six days, price info after one.
 */
using System;
using System.Data.Common;
using Studio.NorveVik.Models.Affiliate;

namespace Script.BLObjects
{
    #region BOM

    public class BLBrickColorInfo
    {
        public int ColorId { get; set; }
        public BLBrickPriceInfo PriceInfo { get; set; }
    }

    public class BLBrickMetaInfo
    {
        public BLBrickColorInfo[] AvailableColors { get; set; }
        public string Weight { get; set; }
        public string DimX { get; set; }
        public string DimY { get; set; }
        public string DimZ { get; set; }
        public DateTime LastUpdatedTime { get; set; }

        /// <summary>
        /// True once more than six days have passed; 6.5 days gives true.
        /// </summary>
        public bool IsNeedToUpdate => (DateTime.Now - LastUpdatedTime).TotalDays > 6;
    }

    public class BLBrickPriceInfo
    {
        public BLBrickPriceInfo()
        {

        }

        /// <summary>
        /// Takes the currency from the config's default currency code, then stores the config that
        /// the parameterless GetPrice reads.
        /// </summary>
        public BLBrickPriceInfo(BelleMexConfig belleMexConfig, PriceGuide priceGuide) : this(belleMexConfig.DefaultCurrency.code, priceGuide)
        {
            BelleMexConfig = belleMexConfig;
        }

        private BLBrickPriceInfo(string currency, PriceGuide priceGuide)
        {
            this.Currency = currency;
            this.LastUpdatedTime = DateTime.Now;
            // Average price is total price over total quantity: 12.50 over 5 gives 2.5. A total of
            // zero or less, or a quantity of zero, gives -1.
            var temp = decimal.ToDouble(priceGuide.OrderedNew.TotalPrice);
            this.NewSold = temp > 0 && priceGuide.OrderedNew.TotalQuantity != 0
                ? temp / priceGuide.OrderedNew.TotalQuantity
                : -1;
            temp = decimal.ToDouble(priceGuide.OrderedUsed.TotalPrice);
            this.UsedSold = temp > 0 && priceGuide.OrderedUsed.TotalQuantity != 0
                ? temp / priceGuide.OrderedUsed.TotalQuantity
                : -1;
            temp = decimal.ToDouble(priceGuide.InventoryNew.TotalPrice);
            this.NewStock = temp > 0 && priceGuide.InventoryNew.TotalQuantity != 0
                ? temp / priceGuide.InventoryNew.TotalQuantity
                : -1;
            temp = decimal.ToDouble(priceGuide.InventoryUsed.TotalPrice);
            this.UsedStock = temp > 0 && priceGuide.InventoryUsed.TotalQuantity != 0
                ? temp / priceGuide.InventoryUsed.TotalQuantity
                : -1;
        }
        
        /// <summary>
        /// Only the setter is public; the config is read inside GetPrice.
        /// </summary>
        public BelleMexConfig BelleMexConfig { private get; set; }

        public double NewSold { get; set; }
        public double NewStock { get; set; }
        public double UsedSold { get; set; }
        public double UsedStock { get; set; }

        public string Currency { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        /// <summary>
        /// True once more than one day has passed since LastUpdatedTime.
        /// </summary>
        public bool IsNeedUpdate => (DateTime.Now- LastUpdatedTime).TotalDays > 1;

        public double GetPrice()
        {
            // Without a config, from the parameterless constructor or a null set, the price is -1.
            if (BelleMexConfig == null)
            {
                return -1;
            }
            return GetPrice(BelleMexConfig.PriceGuideIsUsingNew, BelleMexConfig.PriceGuideIsUsingStock, BelleMexConfig.IsEnabledPriceGuideFallBackOption);
        }

        /// <summary>
        /// New parts fall back to used parts of the same kind, sold or in stock, and used parts
        /// fall back to new. The fallback can itself be -1.
        /// </summary>
        public double GetPrice(bool newParts, bool inStock, bool useFallbackPrice = true)
        {
            if (newParts)
            {
                if (inStock)
                {
                    // With NewStock -1 and UsedStock 0.8, the result is 0.8 when fallback is on
                    // and -1 when it is off.
                    return NewStock < 0 & useFallbackPrice ? UsedStock : NewStock;
                }
                
                return NewSold < 0 & useFallbackPrice ? UsedSold : NewSold;
            }

            if (inStock)
            {
                return UsedStock < 0 & useFallbackPrice  ? NewStock : UsedStock;
            }

            return UsedSold < 0 & useFallbackPrice ? NewSold : UsedSold;
        }
    }

    #endregion
}
