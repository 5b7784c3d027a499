// Stand-in for MvvmCross.Plugin.Json 7 (not served): IMvxJsonConverter (MvvmCross.Base) on the served Newtonsoft.Json.
using System;
using System.IO;
using MvvmCross.Base;
using MvvmCross.Plugin;
using Newtonsoft.Json;

namespace MvvmCross.Plugin.Json
{
    public class MvxJsonConverter : IMvxJsonConverter
    {
        /// <summary>
        /// Unlike the plugin's converter, these settings register no enum converter.
        /// </summary>
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
            DateFormatHandling = DateFormatHandling.IsoDateFormat
        };

        public T DeserializeObject<T>(string inputText) => JsonConvert.DeserializeObject<T>(inputText, Settings);

        public T DeserializeObject<T>(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            using (var jsonReader = new JsonTextReader(reader))
                return JsonSerializer.Create(Settings).Deserialize<T>(jsonReader);
        }

        public object DeserializeObject(Type type, string inputText) => JsonConvert.DeserializeObject(inputText, type, Settings);

        public string SerializeObject(object toSerialise) => JsonConvert.SerializeObject(toSerialise, Formatting.None, Settings);
    }

    /// <summary>Registers IMvxJsonConverter.</summary>
    [MvxPlugin]
    [Preserve(AllMembers = true)]
    public class Plugin : IMvxPlugin
    {
        public void Load() => Mvx.IoCProvider.RegisterSingleton<IMvxJsonConverter>(new MvxJsonConverter());
    }
}
