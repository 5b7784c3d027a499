/*
 * Holds a string constant used as a message key for logged-user changes.
 */
namespace GalroVan.Core.Classes
{
    public static class AppMessages
    {
        public const string LogedUserChange = "msg_LogedUserChange";
    }
}
