/*
 * Lists three crash-log sending levels: None, All and BaseException.
 */
namespace GalroVan.Core.Helpers
{
    public enum SendCrashLogLevel
    {
        None,

        All,

        BaseException
    }
}
