/*
 * Internal exception for failures deleting offline data; the parameterless form carries a fixed
 * default message.
 */
using System;

namespace JalvaTro.Core.DataProvider
{
    internal class DeleteDataProviderException : Exception
    {

        public DeleteDataProviderException()
            : base("Chyba mazání offline dat*") { }

        public DeleteDataProviderException(string message)
            : base(message) { }
    }
}
