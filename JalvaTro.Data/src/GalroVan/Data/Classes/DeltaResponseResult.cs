/*
 * Carries one settable timestamp, Time, and no other state.
 */
using System;

namespace GalroVan.Data.Classes
{
    public class DeltaResponseResult
    {
        public DateTime Time { get; set; }
    }
}
