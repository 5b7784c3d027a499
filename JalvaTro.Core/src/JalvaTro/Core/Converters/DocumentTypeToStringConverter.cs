/*
 * Translates a document type into its localized diary label for MvvmCross bindings. A switch picks
 * one resource key for each known type, and that string is returned as is, with no label or
 * prefix.
 */
using MvvmCross.Converters;
using System;
using System.Globalization;
using GalroVan.Core.Classes;
using GalroVan.Data.Models;

namespace JalvaTro.Core.Converters
{
    /// <summary>
    /// Maps a document type to its localized name; a type not listed gives an empty string.
    /// </summary>
    public class DocumentTypeToStringConverter : MvxValueConverter<DocumentType, string>
    {
        protected override string Convert(DocumentType value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            // This empty value is what any type not matched below returns.
            var res = "";
            // Keys are "diaryDocumentType_" plus the member name, so a new enum member needs a
            // case here and a resource entry to show anything.
            switch (value)
            {
                case DocumentType.BasicDocument:
                    res = CoreResourceManager.GetResourceString("diaryDocumentType_BasicDocument");
                    break;
                case DocumentType.ProjectDocumentation:
                    res = CoreResourceManager.GetResourceString("diaryDocumentType_ProjectDocumentation");
                    break;
                case DocumentType.TestAndMeasurement:
                    res = CoreResourceManager.GetResourceString("diaryDocumentType_TestAndMeasurement");
                    break;
                case DocumentType.Other:
                    res = CoreResourceManager.GetResourceString("diaryDocumentType_Other");
                    break;
                default:
                    break;
            }
            // For Other, the result is just the "diaryDocumentType_Other" string.
            return res;


        }
    }
}
