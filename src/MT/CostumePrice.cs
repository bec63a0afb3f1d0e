/*
 * Works out the sale price of a costume item. Items listed in the costume timeline are priced by
 * the chapter of the quest that opens them, using a fixed table of chapter tiers built once in the
 * static constructor. Other items are looked up by their unique key in the costume sale data.
 * Anything not found there, or found with invalid data, gets CostumeSalePrice.MaxValue().
 */
using System;
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;

namespace MT
{
    public static class CostumePrice
    {
        /// <summary>
        /// Chapter price tiers. GetPrice relies on this list being non-empty and sorted ascending
        /// by Chapter.
        /// </summary>
        private static List<PriceData> priceDataList = new List<PriceData>();

        static CostumePrice()
        {
            priceDataList.Add(new PriceData
            {
                Chapter = 1,
                CosmeticPrice = new CostumeSalePrice { EventTicket = 3 },
                JacketPrice = new CostumeSalePrice { EventTicket = 5 },
                PantsPrice = new CostumeSalePrice { EventTicket = 3 }
            });
            priceDataList.Add(new PriceData
            {
                Chapter = 2,
                CosmeticPrice = new CostumeSalePrice { EventTicket = 3 },
                JacketPrice = new CostumeSalePrice { EventTicket = 5 },
                PantsPrice = new CostumeSalePrice { EventTicket = 3 }
            });
            priceDataList.Add(new PriceData
            {
                Chapter = 3,
                CosmeticPrice = new CostumeSalePrice { EventTicket = 5 },
                JacketPrice = new CostumeSalePrice { EventTicket = 10 },
                PantsPrice = new CostumeSalePrice { EventTicket = 5 }
            });
            priceDataList.Add(new PriceData
            {
                Chapter = 4,
                CosmeticPrice = new CostumeSalePrice { EventTicket = 5 },
                JacketPrice = new CostumeSalePrice { EventTicket = 10 },
                PantsPrice = new CostumeSalePrice { EventTicket = 5 }
            });
            priceDataList.Add(new PriceData
            {
                Chapter = 5,
                CosmeticPrice = new CostumeSalePrice { EventTicket = 10 },
                JacketPrice = new CostumeSalePrice { EventTicket = 50 },
                PantsPrice = new CostumeSalePrice { EventTicket = 10 }
            });
            // Sorting by Chapter keeps the forward scan in GetPrice correct even if tiers are
            // added out of order.
            priceDataList.Sort((PriceData data, PriceData other) => data.Chapter.CompareTo(other.Chapter));
        }

        public static CostumeSalePrice GetPrice(this CostumeItem item)
        {
            var info = CostumeTimeline.ItemMap.GetOrDefault(item);
            if (info != null)
            {
                var questRow = GameDB.QuestTable.IdMap.GetOrDefault(info.QuestId);
                // Starts at the lowest tier so chapters below the first entry still get a price.
                // The loop keeps the last tier whose Chapter is at or below the quest's chapter.
                // For chapter 4 it passes tiers 2, 3 and 4, breaks at 5, and a jacket costs 10
                // tickets; chapter 9 ends on tier 5.
                PriceData data = priceDataList[0];
                for (int i = 1; i < priceDataList.Count; i += 1)
                {
                    var pivot = priceDataList[i];
                    if (questRow.ChapterNum < pivot.Chapter)
                    {
                        break;
                    }
                    data = pivot;
                }
                // Only these three item types have a price column; any other type throws.
                switch (item.ItemType)
                {
                    case CostumeItemType.Cosmetic: return data.CosmeticPrice;
                    case CostumeItemType.Jacket: return data.JacketPrice;
                    case CostumeItemType.Pants: return data.PantsPrice;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                // Items that are not in the timeline are priced from the sale data by their unique
                // key.
                string key = item.GetUniqueKey();
                if (CostumeSaleDB.Exist(key))
                {
                    var price = CostumeSaleHelper.GetPrice(key);
                    if (!price.IsValid())
                    {
                        Debug.LogWarning($"CostumePrice.GetPrice, 유효하지 않은 가격 데이터입니다, key={key}");
                        // Invalid sale data is logged and then treated the same as missing data.
                        return CostumeSalePrice.MaxValue();
                    }
                    return price;
                }
                return CostumeSalePrice.MaxValue();
            }
        }

        /// <summary>
        /// One price tier: the first chapter it applies to and the price for each item type.
        /// </summary>
        public class PriceData
        {
            public int Chapter;
            public CostumeSalePrice CosmeticPrice;
            public CostumeSalePrice JacketPrice;
            public CostumeSalePrice PantsPrice;
        }
    }
}
