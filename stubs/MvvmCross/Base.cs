// Stand-in for MvvmCross 7 MvvmCross.Base (not served): IMvxJsonConverter, the interface that the Json plugin implements.
using System;
using System.IO;

namespace MvvmCross.Base
{
    public interface IMvxJsonConverter
    {
        T DeserializeObject<T>(string inputText);
        T DeserializeObject<T>(Stream stream);
        object DeserializeObject(Type type, string inputText);
        string SerializeObject(object toSerialise);
    }
}
