/*
 * Constant msg_ message key strings, plus a mutable static HintDelayGlobal of 500 that matches the
 * value in GlobalSettings.
 */
namespace GalroVan.Core.Classes
{
    public static class TestMessages
    {
        public const string UpdateEntryOnServer = "msg_UpdateEntryOnServer";
        public const string NonWorkingDayOnServer = "msg_NonWorkingDay";
        public const string SetDiaryDayUserLockOnServer = "msg_SetDiaryDayUserLock";
        public const string AddAttachmentMessage = "msg_AddAttachment";
        public static int HintDelayGlobal = 500;
    }
}
