/*
 * Holds a server's bad-request code, message and field errors; ResourceStringCode turns code
 * "ab-12" into "{ServerErrorResourcePrefix}_ab12".
 */
using System.Collections.Generic;

namespace JalvaTro.Core.ApiService
{
    public class BadRequestErrorMessageModel
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public KeyValuePair<string, string>[] Errors { get; set; }

        public string ResourceStringCode => $"{GalroVan.Core.Classes.GlobalSettings.ServerErrorResourcePrefix}_{Code.Replace("-", "")}";
    }
}
