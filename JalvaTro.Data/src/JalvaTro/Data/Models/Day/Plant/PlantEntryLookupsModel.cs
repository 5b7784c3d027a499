/*
 * Plant lookups as mutable lists: history items plus crew and partner names.
 */
using System.Collections.Generic;

namespace JalvaTro.Data.Models.Day.Plant
{
	public class PlantEntryLookupsModel
	{
        public List<PlantEntryHistoryModel> History { get; set; }
        public List<string> Crews { get; set; }
        public List<string> Partners { get; set; }
    }
}
