/*
 * Labour lookups as mutable lists: history items plus profession and partner names.
 */
using System.Collections.Generic;

namespace JalvaTro.Data.Models.Day.Labour
{
	public class LabourEntryLookupsModel
	{
        public List<LabourEntryHistoryModel> History { get; set; }
        public List<string> Professions { get; set; }
        public List<string> Partners { get; set; }
    }
}
