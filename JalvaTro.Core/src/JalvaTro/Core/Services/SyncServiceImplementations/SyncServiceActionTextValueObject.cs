/*
 * Pairs a display text with an integer value and an optional attached object.
 */
using System;

namespace JalvaTro.Core.Services.SyncServiceImplementations
{
    public class SyncServiceActionTextValueObject
    {
        public string Text { get; set; }
        public int Value { get; set; }
        public object Object { get; set; }
    }
}
