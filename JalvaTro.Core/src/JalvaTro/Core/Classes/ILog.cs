/*
 * Declares a log with a settable FilePath. Text is appended synchronously or asynchronously and
 * read back as a string or stream, with checks for existence and deletion.
 */
using System.IO;
using System.Threading.Tasks;

namespace JalvaTro.Core.Classes
{
    public interface ILog
    {
        string FilePath { get; set; }
        string AddLog(string log);
        Task<string> AddLogAsync(string log);
        string GetLog();
        Task<string> GetLogAsync();
        Stream GetLogContentStream();
        bool LogExists();
        bool Delete();
    }
}
