/*
 * Maps view-model values to drawable icon names for MvvmCross bindings: an alert flag, an activity
 * finish mode, an entry edit state, a location source, a section type and billing expiration
 * flags. Each converter starts from an empty name and overwrites it in the matching branch, so the
 * fallback differs per converter. The finish mode and billing converters fall back to "none",
 * while edit state, location source and section type return an empty string when nothing matches.
 * The converters hold no state and do not call each other.
 */
using Android.Graphics.Drawables;
using Android.Widget;
using JalvaTro.Data;
using MvvmCross.Converters;
using System;
using System.Globalization;
using static JalvaTro.Data.BillingEnum;

namespace JalvaTro.Droid.Converters
{
    /// <summary>
    /// True gives the alert icon, and false gives the clock icon.
    /// </summary>
    public class DroidAlertTimeToIconConverter : MvxValueConverter<bool, string>
    {
        /// <summary>
        /// Only the bool decides the result; targetType, parameter and culture are ignored.
        /// </summary>
        protected override string Convert(bool value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            string icon = "";
            if (value)
            {
                icon = "ic_alert_time";
            }
            else
            {
                icon = "ic_clock";
            }
            return icon;
        }
    }

    /// <summary>
    /// Null or any other mode gives "none".
    /// </summary>
    public class DroidFinishedModeToIcon : MvxValueConverter<BuildaryActivityFinishMode?, string>
    {
        protected override string Convert(BuildaryActivityFinishMode? value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            string icon = "";
            // Null is tested first. The lifted enum comparisons below are false for null, so null
            // would also reach the final else and give "none"; this branch just makes that case
            // explicit.
            if(value == null)
            {
                icon = "none";
            }
            else if (value == BuildaryActivityFinishMode.Archive)
            {
                icon = "ic_project_archive";
            }
            else if (value == BuildaryActivityFinishMode.Delete)
            {
                icon = "ic_project_delete";
            }
             else
            {
                icon = "none";
            }
            return icon;
        }
    }

    /// <summary>
    /// New and Changed share the edited icon. Any other state gives an empty name.
    /// </summary>
    public class DroidEntryEditStateToIcon : MvxValueConverter<GalroVan.Data.Classes.EditState, string>
    {
        protected override string Convert(GalroVan.Data.Classes.EditState value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            string icon = "";
            // There is no default case, so Deleted gets the trash icon, and any state without a
            // case, including an unnamed enum value, keeps the initial empty string.
            switch (value)
            {
                case GalroVan.Data.Classes.EditState.Deleted:
                {
                    icon = "ic_attachments_trash";
                    break;
                }
                case GalroVan.Data.Classes.EditState.New:
                {
                    icon = "ic_edited";
                    break;
                }
                case GalroVan.Data.Classes.EditState.Changed:
                {
                    icon = "ic_edited";
                    break;
                }
            }
            return icon;
        }
    }

    /// <summary>
    /// Null gives the no-GPS icon. A source with no case here gives an empty name.
    /// </summary>
    public class DroidLocationSourceToIcon : MvxValueConverter<LocationSource?, string>
    {
        protected override string Convert(LocationSource? value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            string icon = "";
            if (value == null)
            {
                icon = "ic_gps_no";
            }
            else
            {
                // The switch is still on the nullable value, and each case label is compared with
                // its underlying value. Null cannot get here, because the branch above already
                // gave it the no-GPS icon.
                switch (value)
                {
                    case LocationSource.Manual:
                        {
                            icon = "ic_gps_manual";
                            break;
                        }
                    case LocationSource.Satellites:
                        {
                            icon = "ic_gps_satellites";
                            break;
                        }
                }
            }

            return icon;
        }
    }

    /// <summary>
    /// A type with no case here gives an empty icon name.
    /// </summary>
    public class DroidSectionTypeToIcon : MvxValueConverter<SectionType, string>
    {
        protected override string Convert(SectionType value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            string icon = "";
            // There is no default case, so an enum value outside these six, such as an integer
            // cast to SectionType, returns the initial empty string.
            switch (value)
            {
                case SectionType.Labour:
                    icon = "ic_sc_people";
                    break;
                case SectionType.Material:
                    icon = "ic_sc_materials";
                    break;
                case SectionType.Other:
                    icon = "ic_sc_other_entries";
                    break;
                case SectionType.Plant:
                    icon = "ic_sc_excavator";
                    break;
                case SectionType.Weather:
                    icon = "ic_sc_weather";
                    break;
                case SectionType.Work:
                    icon = "ic_sc_works";
                    break;
            }
            return icon;
        }
    }
    /// <summary>
    /// Flags are checked in order, so Expiration wins when both bits are set.
    /// </summary>
    public class DroidBillingModeExpirationToIcon : MvxValueConverter<BillingModeExpiration, string>
    {
        protected override string Convert(BillingModeExpiration value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            string icon = "";
            // Each test masks out one flag, so other bits set alongside it do not change the
            // result. Warning is tested first, so Warning|Expired gives ic_warning, and Expired
            // alone gives ic_expired.
            if ((value & BillingModeExpiration.Warning) == BillingModeExpiration.Warning)
            {
                icon = "ic_warning";
            }
            else if ((value & BillingModeExpiration.Expired) == BillingModeExpiration.Expired)
            {
                icon = "ic_expired";
            }
            else
            {
                // A value with neither flag set gives "none", not the empty name that some of the
                // other converters here return.
                icon = "none";
            }
            return icon;
        }
    }
}
