using JalvaTro.Core.Utils;
using MvvmCross.Converters;
using System;
using System.Globalization;
 
using JalvaTro.Data;
using GalroVan.Core.Classes;

namespace JalvaTro.Core.Converters
{
   /// <summary>
   /// Shows "Type: name" for a cost-estimate record type. The resource keys do not all follow the
   /// enum names; for example, Amount uses the "Si" key.
   /// </summary>
   public class CostEstimateItemTypeToStringConverter : MvxValueConverter<CostEstimateItemTypes.RecordType, string>
    {
        protected override string Convert(CostEstimateItemTypes.RecordType value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            var res ="";
            switch (value)
            {
                case CostEstimateItemTypes.RecordType.Unspecified:
                    res =CoreResourceManager.GetResourceString("costEstimate_RecordTypePr");
                    break;
                case CostEstimateItemTypes.RecordType.Section:
                    res = CoreResourceManager.GetResourceString("costEstimate_RecordTypeSp");
                    break;
                case CostEstimateItemTypes.RecordType.Parameter:
                    res = CoreResourceManager.GetResourceString("costEstimate_RecordTypePa");
                    break;
                case CostEstimateItemTypes.RecordType.SheetItem:
                    res = CoreResourceManager.GetResourceString("costEstimate_RecordTypeSe");
                    break;
                case CostEstimateItemTypes.RecordType.Item:
                    res = CoreResourceManager.GetResourceString("costEstimate_RecordTypeI");
                    break;
                case CostEstimateItemTypes.RecordType.Amount:
                    res = CoreResourceManager.GetResourceString("costEstimate_RecordTypeSi");
                    break;
                case CostEstimateItemTypes.RecordType.GMTitle:
                    res = CoreResourceManager.GetResourceString("costEstimate_RecordTypeSg");
                    break;
                // Unknown types still get the "Type:" label, with an empty name after it.
                default:
                    break;
            }

            return String.Format("{0}: {1}", CoreResourceManager.GetResourceString("costEstimate_Type"), res);
        }
    }
}
