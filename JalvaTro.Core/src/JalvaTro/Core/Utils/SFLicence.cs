/*
 * Exposes a single licence key string as a compile-time constant.
 */
namespace JalvaTro.Core.Utils
{
    public static class SFLicence
    {
        public const string LicenceKey = "YOUR_SYNCFUSION_LICENSE_KEY";
    }
}
