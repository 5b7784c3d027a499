/*
 * Turns a billing plan mode and an expiration state into three answers: whether a warning applies,
 * which localized warning text to show, and whether project access is denied. The warning check
 * and the message lookup walk the same nested switches, mode first and then expiration. Expiration
 * values are combined with bitwise OR, so a Standard or Individual state can carry Finished
 * together with Warning or Expired. Each case label matches only that exact combined value. Texts
 * are looked up in the core resources on every call, with a key that depends on the current
 * platform.
 */
using GalroVan.Core.Classes;
using JalvaTro.Data;
using Newtonsoft.Json;
using System.Text;
using Xamarin.Essentials;
using static JalvaTro.Data.BillingEnum;


namespace JalvaTro.Core.ViewModels.Billing
{
    /// <summary>
    /// Maps plan mode and expiration state to warning flags, message texts and access decisions.
    /// </summary>
    public static class BillingStatusHelper
    {
        /// <summary>
        /// True for exactly the combinations that have a message in ProjectBillingWarningMessgae;
        /// the two switches must be kept in step.
        /// </summary>
        public static bool CheckBillingWarning(BillingMode mode, BillingModeExpiration expiration)
        {
            // Any mode or expiration not listed leaves this false, for example Trial with Finished
            // | Warning.
            var result = false;
            switch (mode)
            {
                case BillingMode.Trial:
                    // Trial has no Finished cases, so a Trial value with the Finished bit set
                    // matches nothing and gives false.
                    switch (expiration)
                    {
                        case BillingModeExpiration.Warning:
                        case BillingModeExpiration.Expired:
                            result = true;
                            break;
                    }
                    break;
                case BillingMode.Standard:
                    switch (expiration)
                    {
                        // A switch compares the whole flags value for equality, so Finished |
                        // Warning matches here but a value with any further bit set does not.
                        case BillingModeExpiration.Finished | BillingModeExpiration.Warning:
                        case BillingModeExpiration.Finished | BillingModeExpiration.Expired:
                        // Standard warns for the plain states as well as for their Finished
                        // combinations, four cases in all.
                        case BillingModeExpiration.Warning:
                        case BillingModeExpiration.Expired:
                            result = true;
                            break;
                    }
                    break;
                // Individual plans warn only about finishing states, not about plain Warning or
                // Expired.
                case BillingMode.Individual:
                    switch (expiration)
                    {
                        case BillingModeExpiration.Finished | BillingModeExpiration.Warning:
                        case BillingModeExpiration.Finished | BillingModeExpiration.Expired:
                            result = true;
                            break;
                    }
                    break;
            }

            return result;
        }

        public static string ProjectBillingWarningMessgae(BillingMode mode, BillingModeExpiration expiration)
        {
            // Empty string is returned when a combination has no message.
            var result = "";
            // An unlisted mode skips every case and returns the empty string.
            switch (mode)
            {
                case BillingMode.Trial:
                    switch (expiration)
                    {
                        case BillingModeExpiration.Warning:
                            // For example, Trial with Warning looks up "billing_trialWarning" on
                            // Android and "IOSbilling_trialWarning" on iOS.
                            result = GetPlatformResourceString("billing_trialWarning");
                            break;
                        case BillingModeExpiration.Expired:
                            result = GetPlatformResourceString("billing_trialExpired");
                            break;
                    }
                    break;
                case BillingMode.Standard:
                    switch (expiration)
                    {
                        // Each message case pairs with a true case in CheckBillingWarning; a label
                        // added to one switch and not the other gives a warning with empty text,
                        // or text that is never shown.
                        case BillingModeExpiration.Finished | BillingModeExpiration.Warning:
                            result = GetPlatformResourceString("billing_standardFinishedWarning");
                            break;
                        case BillingModeExpiration.Finished | BillingModeExpiration.Expired:
                            result = GetPlatformResourceString("billing_standardFinishedExpired");
                            break;
                        case BillingModeExpiration.Warning:
                            result = GetPlatformResourceString("billing_standardWarning");
                            break;
                        case BillingModeExpiration.Expired:
                            result = GetPlatformResourceString("billing_standardExpired");
                            break;
                    }
                    break;
                case BillingMode.Individual:
                    switch (expiration)
                    {
                        case BillingModeExpiration.Finished | BillingModeExpiration.Warning:
                            result = GetPlatformResourceString("billing_individualFinishedWarning");
                            break;
                        case BillingModeExpiration.Finished | BillingModeExpiration.Expired:
                            result = GetPlatformResourceString("billing_individualFinishedExpired");
                            break;
                    }
                    break;
            }

            return result;
        }

        public static bool ProjectAccesDenied(BillingMode mode, BillingModeExpiration expiration)
        {
            // Mode is ignored. HasFlag treats the enum as a bit set, so any value containing the
            // Expired bits counts as denied.
            return expiration.HasFlag(BillingModeExpiration.Expired);
        }

        static string GetResourceString(string index)
        {
	        // ResourceManager.GetString returns null when the key is not in the resources.
	        return JalvaTro.Core.Properties.Resources.ResourceManager.GetString(index);
        }

        /// <summary>
        /// On iOS the key is prefixed with "IOS", so every billing text needs both platform entries
        /// in the resources.
        /// </summary>
        static string GetPlatformResourceString(string index)
        {
            // The platform is read on every call, so no text is cached between calls.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                return Properties.Resources.ResourceManager.GetString("IOS" + index);
            }

            // A missing key gives null here, not the empty string that
            // ProjectBillingWarningMessgae returns for an unmatched combination, so callers may
            // see either value when there is no text.
            return Properties.Resources.ResourceManager.GetString(index);
        }
    }
}
