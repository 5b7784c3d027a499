/*
 * Internal exception for failures reading offline data; the parameterless form carries a fixed
 * default message.
 */
using System;

namespace JalvaTro.Core.DataProvider
{
    internal class ReadDataProviderException : Exception
    {

        public ReadDataProviderException()
            : base("Chyba načtení offline dat*") { }

        public ReadDataProviderException(string message)
            : base(message) { }
    }
}
