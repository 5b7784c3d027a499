/*
 * Work lookups as mutable lists of unit and partner names.
 */
using System.Collections.Generic;

namespace JalvaTro.Data.Models.Day.Work
{
	public class WorkEntryLookupsModel
	{
        public List<string> Units { get; set; }
        public List<string> Partners { get; set; }
    }
}
