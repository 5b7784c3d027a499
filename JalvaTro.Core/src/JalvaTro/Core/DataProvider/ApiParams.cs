/*
 * A dictionary from string keys to string values that adds nothing to its base.
 */
using System.Collections.Generic;

namespace JalvaTro.Core.DataProvider
{
    public class ApiParams : Dictionary<string, string>
    {
        public ApiParams() : base() { }
    }
}
