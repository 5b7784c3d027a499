/*
 * Other-entry lookups as mutable lists of specification and partner names.
 */
using System.Collections.Generic;

namespace JalvaTro.Data.Models.Day.Other
{
	public class OtherEntryLookupsModel
	{
        public List<string> Specifications { get; set; }
        public List<string> Partners { get; set; }
    }
}
