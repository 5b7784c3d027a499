/*
 * Internal exception for failures saving offline data; the parameterless form carries a fixed
 * default message.
 */
using System;

namespace JalvaTro.Core.DataProvider
{
    internal class WriteDataProviderException : Exception
    {

        public WriteDataProviderException()
            : base("Chyba uložení offline dat*") { }

        public WriteDataProviderException(string message)
            : base(message) { }
    }
}
