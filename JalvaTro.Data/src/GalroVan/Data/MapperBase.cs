/*
 * Gives subclasses a date parser that returns null instead of throwing.
 */
using System;

namespace GalroVan.Data
{
    public class MapperBase
    {
        protected static DateTime? ParseDate(string source)
        {
            DateTime? result = null;
            DateTime resultDate;

            // Null, empty or unparseable text makes TryParse fail, which leaves null. Parsing
            // follows the current culture.
            if (DateTime.TryParse(source, out resultDate))
            {
                result = resultDate;
            }

            return result;
        }
    }
}
