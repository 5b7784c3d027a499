/*
 * Converts diary sections, with their fields and settings, between the server reply, the in-memory
 * Section model and the SQLite offline model. Each Map overload fills the target it receives and
 * returns it, and the list overloads append to the given list rather than clearing it. Each
 * SectionField built here gets a back reference to its Section, plus a Size and SectionType
 * derived from its Name by two private lookups. The mapping to the offline model copies neither
 * the back references nor the derived values, so they are rebuilt each time a section is loaded
 * from it.
 */
using JalvaTro.Data;
using JalvaTro.Data.Models.Section;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalroVan.Data
{
    public class SectionMapper
    {
        /// <summary>
        /// Copies the three permission flags and appends one Section per reply item to target,
        /// which is not cleared first. A null Items list adds nothing.
        /// </summary>
        public static DiarySections Map(DiarySections target, GetSectionsResponse source)
        {
            target.CanAdministrate = source.CanAdministrate;
            target.CanMakeOtherEntry = source.CanMakeOtherEntry;
            target.CanMakeRegularEntry = source.CanMakeRegularEntry;
            if (source.Items != null)
            {
                foreach (var item in source.Items)
                {
                    // Each new Section gets target.Diary before mapping, so every section refers
                    // to the diary of the collection it joins.
                    var section = Map(new Section { Diary = target.Diary }, item);
                    target.Add(section);
                }
            }
            
            return target;
        }

        /// <summary>
        /// Requires source.Fields and source.Settings to be non-null, since this overload has no
        /// null check. Type, Order, MaxLength and Mode are cast from the reply values. The enum
        /// casts do no validation, so a number with no matching member is kept as is.
        /// </summary>
        public static Section Map(Section target, SectionResponseModel source)
        {
            target.Id = source.Id;
            target.DiaryId = source.DiaryId;
            target.Type = (SectionType) source.Type;
            target.Name = source.Name;
            target.ShortName = source.ShortName;
            target.Order = (byte) source.Order;
            target.CanMakeData = source.CanMakeData;
            target.Fields = new List<SectionField>();
            foreach (var field in source.Fields)
            {
                var targetField = new SectionField();
                targetField.Caption = field.Caption;
                targetField.Id = field.Id;
                targetField.MaxLength = (byte?) field.MaxLength;
                targetField.Mode = (SectionFieldMode) field.Mode;
                targetField.Name = field.Name;
                targetField.Order = (byte) field.Order;
                targetField.SectionId = field.SectionId;
                targetField.Section = target;
                // Size and SectionType depend only on Name, so Name must already be set when these
                // two calls run, as it is above.
                targetField.Size = GetFieldSize(targetField);
                targetField.SectionType = GetFieldType(targetField);
                target.Fields.Add(targetField);
            }
            target.Settings = new List<SectionSetting>();
            foreach (var setting in source.Settings)
            {
                var targetSetting = new SectionSetting();
                targetSetting.SectionId = setting.SectionId;
                targetSetting.Section = target;
                targetSetting.Key = setting.Key;
                // Each setting value is turned into text with ToString(), whatever type the reply
                // holds it in.
                targetSetting.Value = setting.Value.ToString();

                target.Settings.Add(targetSetting);
            }
            return target;
        }            

        /// <summary>
        /// Works like the reply overload, with two differences: null Fields or Settings lists give
        /// empty lists, and MaxLength, Mode and Order are assigned without casts because the
        /// offline model already holds compatible types.
        /// </summary>
        public static Section Map(Section  target, SectionOfflineModel source)
        {
            target.DiaryId = source.DiaryId;
            target.Id = source.Id;
            target.Type = (SectionType)source.Type;
            target.Name = source.Name;
            target.ShortName = source.ShortName;
            target.Order = source.Order;
            target.CanMakeData = source.CanMakeData;
            target.Fields = new List<SectionField>();
            if (source.Fields != null)
            {
                foreach (var field in source.Fields)
                {
                    var targetField = new SectionField();
                    targetField.Caption = field.Caption;
                    targetField.Id = field.Id;
                    targetField.MaxLength = field.MaxLength;
                    targetField.Mode = field.Mode;
                    targetField.Name = field.Name;
                    targetField.Order = field.Order;
                    targetField.SectionId = field.SectionId;
                    targetField.Section = target;
                    targetField.Size = GetFieldSize(targetField);
                    targetField.SectionType = GetFieldType(targetField);
                    target.Fields.Add(targetField);
                }
            }
            target.Settings = new List<SectionSetting>();
            if (source.Settings != null)
            {
                foreach (var setting in source.Settings)
                {
                    var targetSetting = new SectionSetting();
                    targetSetting.SectionId = setting.SectionId;
                    targetSetting.Section = target;
                    targetSetting.Key = setting.Key;
                    targetSetting.Value = setting.Value.ToString();

                    target.Settings.Add(targetSetting);
                }
            }
            return target;
        }



        /// <summary>
        /// Appends one Section per offline model to target without clearing it; source must not be
        /// null.
        /// </summary>
        public static List<Section> Map(List<Section> target, List<SectionOfflineModel> source)
        {
            foreach (var section in source)
            {
                target.Add(Map(new Section(), section));
            }
            return target;
        }

        /// <summary>
        /// Reverse of the offline-to-Section mapping. Fields and Settings must be non-null, and the
        /// Type enum is narrowed to a byte. Size, SectionType and the Section back references are
        /// not copied, because the offline-to-Section overload rebuilds them from Name and the
        /// parent.
        /// </summary>
        public static SectionOfflineModel Map(SectionOfflineModel target, Section source)
        {
            target.DiaryId = source.DiaryId;
            target.Id = source.Id;
            target.Type = (byte)source.Type;
            target.Name = source.Name;
            target.ShortName = source.ShortName;
            target.Order = source.Order;
            target.CanMakeData = source.CanMakeData;
            target.Fields = new List<SectionFieldOfflineModel>();
            foreach (var field in source.Fields)
            {
                var targetField = new SectionFieldOfflineModel();
                targetField.Caption = field.Caption;
                targetField.Id = field.Id;
                targetField.MaxLength = field.MaxLength;
                targetField.Mode = field.Mode;
                targetField.Name = field.Name;
                targetField.Order = field.Order;
                targetField.SectionId = field.SectionId;
                target.Fields.Add(targetField);
            }
            target.Settings = new List<SectionSettingOfflineModel>();
            foreach (var setting in source.Settings)
            {
                var targetSetting = new SectionSettingOfflineModel();
                targetSetting.SectionId = setting.SectionId;
                targetSetting.Key = setting.Key;
                targetSetting.Value = setting.Value.ToString();

                target.Settings.Add(targetSetting);
            }
            return target;
        }

        /// <summary>
        /// Appends to target without clearing it.
        /// </summary>
        public static List<SectionOfflineModel> Map(List<SectionOfflineModel> target, List<Section> source)
        {
            foreach (var section in source)
            {
                target.Add(Map(new SectionOfflineModel(), section));
            }
            return target;
        }

        /// <summary>
        /// Looks up a fixed size by exact, case-sensitive Name. Any name not listed, such as
        /// Description, or a null Name, gets the default 100. For example, a field named "Unit"
        /// gets 15, while "unit" gets 100.
        /// </summary>
        private static byte GetFieldSize(SectionField field)
        {
            byte typeSize = 100;
            if (field.Name == "Temperature")
            {
                typeSize = 16;
            }
            else if (field.Name == "Humidity")
            {
                typeSize = 14;
            }
            else if (field.Name == "Precipitation")
            {
                typeSize = 13;
            }
            else if (field.Name == "WindSpeed")
            {
                typeSize = 16;
            }
            else if (field.Name == "WindBearing")
            {
                typeSize = 16;
            }
            else if (field.Name == "Time")
            {
                typeSize = 16;
            }
            else if (field.Name == "Type")
            {
                typeSize = 9;
            }
            else if (field.Name == "Name")
            {
                typeSize = 50;
            }
            else if (field.Name == "Profession")
            {
                typeSize = 30;
            }
            else if (field.Name == "Contractor")
            {
                typeSize = 50;
            }
            else if (field.Name == "Quantity")
            {
                typeSize = 20;
            }
            else if (field.Name == "Hours")
            {
                typeSize = 20;
            }
            else if (field.Name == "Unit")
            {
                typeSize = 15;
            }
            return typeSize;
        }


        /// <summary>
        /// Link a field with its FieldType (Text, Number, or Other; the lists show the Text fields)
        /// </summary>
        private static SectionFieldType GetFieldType(SectionField field)
        {
            // Name is matched exactly and case-sensitively against the two arrays, and a null Name
            // matches neither. A name in neither array, such as Time, Type or Unit, falls through
            // to Other. For example, "Hours" gives Number while "hours" gives Other.
            var fieldType = SectionFieldType.Other;

            var typePrimaryText = new[]
            {
                "Name",
                "Profession",
                "Contractor",
                "Description",
                "Crew",
                "Owner",
                "DeliveryNumber",
                "Category",
                "Specification"
            };
            // The two arrays share no name, so checking the text list first does not change any
            // result.
            var typeNumber = new[]
            {
                "Quantity",
                "Hours",
                "Number",
                "Temperature",
                "Humidity",
                "Precipitation",
                "WindSpeed",
                "WindBearing"
            };

            if (typePrimaryText.Contains(field.Name))
            {
                fieldType = SectionFieldType.Text;
            }
            else if (typeNumber.Contains(field.Name))
            {
                fieldType = SectionFieldType.Number;
            }
            return fieldType;
        }


    }
}
