/*
 * Turns a cost-estimate record type into display text for MvvmCross bindings. A switch picks one
 * resource string for each known type, and the result always starts with the localized
 * "costEstimate_Type" label, a colon and a space.
 */
using JalvaTro.Core.Utils;
using MvvmCross.Converters;
using System;
using System.Globalization;
 
using JalvaTro.Data;
using CostEstimateItemTypes = JalvaTro.Data.CostEstimateItemTypes;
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
            // Starting from an empty string means an unmatched type still formats cleanly, with
            // nothing after the label.
            var res ="";
            // Each key is "costEstimate_RecordType" plus the member name. A new enum member needs
            // both a case here and a resource entry, or it falls to default.
            switch (value)
            {
                case CostEstimateItemTypes.RecordType.Pr:
                    res =CoreResourceManager.GetResourceString("costEstimate_RecordTypePr");
                    break;
                case CostEstimateItemTypes.RecordType.Sp:
                    res = CoreResourceManager.GetResourceString("costEstimate_RecordTypeSp");
                    break;
                case CostEstimateItemTypes.RecordType.Pa:
                    res = CoreResourceManager.GetResourceString("costEstimate_RecordTypePa");
                    break;
                case CostEstimateItemTypes.RecordType.Se:
                    res = CoreResourceManager.GetResourceString("costEstimate_RecordTypeSe");
                    break;
                case CostEstimateItemTypes.RecordType.I:
                    res = CoreResourceManager.GetResourceString("costEstimate_RecordTypeI");
                    break;
                case CostEstimateItemTypes.RecordType.Si:
                    res = CoreResourceManager.GetResourceString("costEstimate_RecordTypeSi");
                    break;
                case CostEstimateItemTypes.RecordType.Sg:
                    res = CoreResourceManager.GetResourceString("costEstimate_RecordTypeSg");
                    break;
                // Unknown types still get the "Type:" label, with an empty name after it.
                default:
                    break;
            }

            // Two lookups run per call. For Pr the result is the "costEstimate_Type" text, then ":
            // ", then the "costEstimate_RecordTypePr" text. A null lookup result is formatted as
            // empty text.
            return String.Format("{0}: {1}", CoreResourceManager.GetResourceString("costEstimate_Type"), res);
        }
    }
}
