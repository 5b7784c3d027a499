/*
 * A stored preference, holding one value per section and name pair.
 */
using GalroVan.Data;
using SQLite;

namespace JalvaTro.Data
{
    public class Preferences : BaseModel
    {
        public string Section { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
