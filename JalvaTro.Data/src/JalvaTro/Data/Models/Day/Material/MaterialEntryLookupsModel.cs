/*
 * Material lookups as mutable lists: history items plus owner, unit and partner names.
 */
using System.Collections.Generic;

namespace JalvaTro.Data.Models.Day.Material
{
	public class MaterialEntryLookupsModel
	{
        public List<MaterialEntryHistoryModel> History { get; set; }
        public List<string> Owners { get; set; }
        public List<string> Units { get; set; }
        public List<string> Partners { get; set; }
    }
}
