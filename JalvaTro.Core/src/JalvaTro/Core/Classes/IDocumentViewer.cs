/*
 * Declares showing documents from a path or a stream, and saving a stream by file name, optionally
 * to a given path.
 */
using System.IO;
using System.Threading.Tasks;

namespace JalvaTro.Core.Classes
{
    public interface IDocumentViewer
    {
        bool ShowDocumentFile(string filepaht, string mimeType = "");
        Task<bool> ShowDocumentStreamAsync(Stream stream, string fileName, string mimeType);
        Task<string> SaveFileStreamAsync(Stream stream, string fileName, string filePath = null);
    }
}
