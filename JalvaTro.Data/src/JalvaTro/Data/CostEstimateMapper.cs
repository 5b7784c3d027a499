/*
 * Turns a server reply of cost estimate lookup items into CostEstimateItem objects, appending one
 * per reply item to the list it is given. GetCostEstimateItemsResponse is the reply shape and
 * holds the items as an array.
 */
using System.Collections.Generic;
using GalroVan.Data;

namespace JalvaTro.Data
{
    public class CostEstimateMapper : MapperBase
    {
        /// <summary>
        /// source.Items must not be null. target is not cleared, so mapping the same reply twice
        /// duplicates every item.
        /// </summary>
        public static List<CostEstimateItem> Map(List<CostEstimateItem> target, GetCostEstimateItemsResponse source)
        {
            foreach (var costEstimateItemLookup in source.Items)
            {
                target.Add(Map(new CostEstimateItem(), costEstimateItemLookup));
            }
            return target;
        }

        public static CostEstimateItem Map(CostEstimateItem target, CostEstimateItemLookupResponseModel source)
        {
            target.Id = source.Id;
            target.ParentId = source.ParentId;
            target.Level = source.Level;
            target.RecordType = source.RecordType;
            target.Order = source.Order;
            target.ItemType = source.ItemType;
            target.Number = source.Number;
            target.Code = source.Code;
            target.Name = source.Name;
            target.Unit = source.Unit;
            return target;
        }
    }

    public class GetCostEstimateItemsResponse
    {
        public CostEstimateItemLookupResponseModel[] Items { get; set; }
    }
}
