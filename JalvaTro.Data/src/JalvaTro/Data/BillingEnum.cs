/*
 * Nests two byte-backed billing enums. BillingModeExpiration is [Flags], so its values combine;
 * for example, Warning | Expired is 3.
 */
using System;

namespace JalvaTro.Data
{
    public class BillingEnum
    {
        public enum BillingMode : byte
        {
            Trial = 0,
            Standard = 1,
            Individual = 2
        }

        [Flags]
        public enum BillingModeExpiration : byte
        {
            Unexpired = 0,
            Warning = 1,
            Expired = 2,
            Finished = 4
        }
    }
}
