/*
 * Turns exceptions into user dialogs and optional App Center error reports. ShowAlertAsync and
 * ShowConfirmAlertAsync take either a specific exception type or System.Exception, which is tested
 * against known types and forwarded to the typed overload. Each path logs through Serilog, hides
 * the loading indicator, shows an alert or confirm with localized text plus the caller's
 * additionalMessage, and calls SendCrashLog. Whether SendCrashLog actually reports depends on the
 * sendCrashLog flag set by the constructors, which the generic alert path can also turn on.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Properties;
using Serilog;
using MvvmCross;
using JalvaTro.Core.Classes;
using JalvaTro.Data;
using Microsoft.AppCenter.Crashes;
using GalroVan.Core.OfflineDataProvider;

namespace GalroVan.Core.Helpers
{
    public class ExceptionAlertHelper
    {
        JalvaTro.Core.Services.IDeltaUserDialogService DeltaUserDialogs;
        /// <summary>
        /// Gate checked by SendCrashLog; nothing is reported while it is false.
        /// </summary>
        private bool sendCrashLog;
        /// <summary>
        /// Defaults to BaseException; together with sendCrashLog it decides whether reports are
        /// sent.
        /// </summary>
        private SendCrashLogLevel sendCrashLogLevel = SendCrashLogLevel.BaseException;

        /// <summary>
        /// true maps to level All; false keeps the BaseException default, so no report is sent
        /// while the flag stays false.
        /// </summary>
        public ExceptionAlertHelper(JalvaTro.Core.Services.IDeltaUserDialogService deltaUserDialogs, bool sendCrashLog)
        {
            this.DeltaUserDialogs = deltaUserDialogs;
            this.sendCrashLog = sendCrashLog;
            if (sendCrashLog)
                this.sendCrashLogLevel = SendCrashLogLevel.All;
        }

        /// <summary>
        /// The flag follows from the level: only All enables reporting from the start, so the
        /// default BaseException leaves sendCrashLog false.
        /// </summary>
        public ExceptionAlertHelper(JalvaTro.Core.Services.IDeltaUserDialogService deltaUserDialogs, SendCrashLogLevel sendCrashLogLevel = SendCrashLogLevel.BaseException)
        {
            this.DeltaUserDialogs = deltaUserDialogs;
            this.sendCrashLogLevel = sendCrashLogLevel;
            this.sendCrashLog = sendCrashLogLevel == SendCrashLogLevel.All;
        }

        /// <summary>
        /// Picks the main text from the server error: the localized text for ResourceStringCode
        /// when Code is set and that resource exists, otherwise Error.Message, otherwise no main
        /// alert. With no Error at all, the exception's own message is shown instead.
        /// </summary>
        public async Task ShowAlertAsync(InvalidRequestException exception, string additionalMessage = "")
        {
            if (exception.Error != null)
            {
                // Both checks are needed: a Code whose ResourceStringCode has no resource entry
                // falls through to Error.Message.
                if (!string.IsNullOrEmpty(exception.Error.Code) && !string.IsNullOrEmpty(Resources.ResourceManager.GetString(exception.Error.ResourceStringCode)))
                {
                    DeltaUserDialogs.HideLoading();
                    await DeltaUserDialogs.AlertAsync($"{Resources.ResourceManager.GetString(exception.Error.ResourceStringCode)}\n{additionalMessage}",
                        Resources.ResourceManager.GetString("sync_InvalidRequestException"));
                }
                else if (!string.IsNullOrEmpty(exception.Error.Message))
                {
                    DeltaUserDialogs.HideLoading();
                    await DeltaUserDialogs.AlertAsync($"{exception.Error.Message}\n{additionalMessage}",
                        Resources.ResourceManager.GetString("sync_InvalidRequestException"));
                }

                // Runs even after a main alert above, so each listed error value gets its own
                // Serilog entry and its own dialog, one after another.
                if (exception.Error.Errors != null && exception.Error.Errors.Length > 0)
                {
                    foreach (var exceptionError in exception.Error.Errors)
                    {
                        Log.Error($"ShowAlert Alert :{exceptionError.Value}");
                        DeltaUserDialogs.HideLoading();
                        await DeltaUserDialogs.AlertAsync(exceptionError.Value, Resources.ResourceManager.GetString("sync_InvalidRequestException"));
                    }
                }
            }
            else
            {
                Log.Error($"ShowAlert Alert :{exception.Message}");
                DeltaUserDialogs.HideLoading();
                await DeltaUserDialogs.AlertAsync($"{exception.Message}\n{additionalMessage}",
                    Resources.ResourceManager.GetString("sync_InvalidRequestException"));
            }
            // Called on every path through this method; SendCrashLog itself decides whether
            // anything is sent.
            this.SendCrashLog(exception);
        }

        /// <summary>
        /// Dispatches on the runtime type; the casts make the compiler bind the matching typed
        /// overload. Any other exception gets a generic alert with its own message and a
        /// common_Error title.
        /// </summary>
        public async Task ShowAlertAsync(System.Exception exception, string additionalMessage = "")
        {
            // Each matched branch ends the method, so the generic alert below and its flag change
            // are skipped.
            if (exception is InvalidRequestException)
            {
                await ShowAlertAsync((InvalidRequestException)exception, additionalMessage);
                return;
            }

            if (exception is InternalServerErrorException)
            {
                await ShowAlertAsync((InternalServerErrorException)exception, additionalMessage);
                return;
            }

            if (exception is NotResponseException)
            {
                await ShowAlertAsync((NotResponseException)exception, additionalMessage);
                return;
            }

            if (exception is NotFoundException)
            {
                await ShowAlertAsync((NotFoundException)exception, additionalMessage);
                return;
            }
            if (exception is NotFoundOfflineException)
            {
                await ShowAlertAsync((NotFoundOfflineException)exception, additionalMessage);
            }
            else
            {
                if (string.IsNullOrEmpty(additionalMessage))
                    additionalMessage = "";
                Log.Error($"ShowAlertAsync Alert :{exception.Message}\n{additionalMessage}");
                DeltaUserDialogs.HideLoading();
                await DeltaUserDialogs.AlertAsync($"{exception.Message}\n{additionalMessage}",
                    Resources.ResourceManager.GetString("common_Error"));
                // This sets the instance field, not a local: after one generic exception,
                // sendCrashLog stays true for all later calls whenever the level is anything other
                // than BaseException.
                sendCrashLog = this.sendCrashLog || this.sendCrashLogLevel != SendCrashLogLevel.BaseException;
                SendCrashLog(exception);
            }
        }

        /// <summary>
        /// Like the other typed overloads, this shows fixed localized text chosen by the exception
        /// type; the exception's own message only goes to the log.
        /// </summary>
        public async Task ShowAlertAsync(NotFoundOfflineException exception, string additionalMessage = "")
        {
            Log.Error($"ShowAlertAsync Alert :{exception.Message}\n{additionalMessage}");
            DeltaUserDialogs.HideLoading();
            await DeltaUserDialogs.AlertAsync($"{Resources.ResourceManager.GetString("sync_NotFoundOfflineData")}\n{additionalMessage}",
                Resources.ResourceManager.GetString("common_Error"));
            this.SendCrashLog(exception);
        }

        public async Task ShowAlertAsync(NotFoundException exception, string additionalMessage = "")
        {
            Log.Error($"ShowAlertAsync Alert :{exception.Message}\n{additionalMessage}");
            DeltaUserDialogs.HideLoading();
            await DeltaUserDialogs.AlertAsync($"{Resources.ResourceManager.GetString("sync_NotFoundServerException")}\n{additionalMessage}",
                Resources.ResourceManager.GetString("common_Error"));
            this.SendCrashLog(exception);
        }

        public async Task ShowAlertAsync(NotResponseException exception, string additionalMessage = "")
        {
            Log.Error($"ShowAlertAsync Alert :{exception.Message}\n{additionalMessage}");
            DeltaUserDialogs.HideLoading();
            await DeltaUserDialogs.AlertAsync($"{Resources.ResourceManager.GetString("sync_NotResponseException")}\n{additionalMessage}",
                Resources.ResourceManager.GetString("common_Error"));
            this.SendCrashLog(exception);
        }

        public async Task ShowAlertAsync(InternalServerErrorException exception, string additionalMessage = "")
        {
            Log.Error($"ShowAlertAsync Alert :{exception.Message}\n{additionalMessage}");
            DeltaUserDialogs.HideLoading();
            await DeltaUserDialogs.AlertAsync($"{Resources.ResourceManager.GetString("sync_InternalServerError")}\n{additionalMessage}",
                Resources.ResourceManager.GetString("common_Error"));
            this.SendCrashLog(exception);

        }


        /// <summary>
        /// Chooses its text like ShowAlertAsync(InvalidRequestException) but uses confirm dialogs.
        /// result holds the answer from the last dialog shown. It stays false when Error exists but
        /// has no Code, Message or Errors, because then no dialog opens.
        /// </summary>
        public async Task<bool> ShowConfirmAlertAsync(InvalidRequestException exception, string additionalMessage = "")
        {
            bool result = false;
            if (exception.Error != null)
            {
                // Only Code is tested here; the resource text for ResourceStringCode is used as
                // returned.
                if (!string.IsNullOrEmpty(exception.Error.Code))
                {
                    DeltaUserDialogs.HideLoading();
                    result = await DeltaUserDialogs.ConfirmAsync($"{Resources.ResourceManager.GetString(exception.Error.ResourceStringCode)}\n{additionalMessage}",
                        Resources.ResourceManager.GetString("sync_InvalidRequestException"));
                }
                else if (!string.IsNullOrEmpty(exception.Error.Message))
                {
                    // With only a Message, the text appears twice: first as an alert, then as the
                    // confirm whose answer is kept.
                    DeltaUserDialogs.HideLoading();
                    await DeltaUserDialogs.AlertAsync(exception.Error.Message,
                        Resources.ResourceManager.GetString("sync_InvalidRequestException"));
                    result = await DeltaUserDialogs.ConfirmAsync($"{exception.Error.Message}\n{additionalMessage}",
                        Resources.ResourceManager.GetString("sync_InvalidRequestException"));
                }

                if (exception.Error.Errors != null && exception.Error.Errors.Length > 0)
                {
                    foreach (var exceptionError in exception.Error.Errors)
                    {
                        Log.Error($"ShowAlert Alert :{exceptionError.Value}");
                        DeltaUserDialogs.HideLoading();
                        // Each answer overwrites the previous one, including any answer from the
                        // Code or Message branch, so only the final dialog decides the result.
                        result = await DeltaUserDialogs.ConfirmAsync($"{exceptionError.Value}\n{additionalMessage}",
                            Resources.ResourceManager.GetString("sync_InvalidRequestException"));
                    }

                }
            }
            else
            {
                Log.Error($"ShowConfirmAlert Alert :{exception.Message}\n{additionalMessage}");
                DeltaUserDialogs.HideLoading();
                result = await DeltaUserDialogs.ConfirmAsync($"{exception.Message}\n{additionalMessage}",
                    Resources.ResourceManager.GetString("sync_InvalidRequestException"));
            }
            this.SendCrashLog(exception);
            return result;
        }

        /// <summary>
        /// Forwards InvalidRequestException and NotResponseException to their confirm overloads;
        /// every other type gets a confirm showing its raw message.
        /// </summary>
        public async Task<bool> ShowConfirmAlertAsync(System.Exception exception, string additionalMessage = "")
        {
            if (exception is InvalidRequestException)
                return await ShowConfirmAlertAsync((InvalidRequestException)exception, additionalMessage);

            if (exception is NotResponseException)
                return await ShowConfirmAlertAsync((NotResponseException)exception, additionalMessage);

            Log.Error($"ShowConfirmAlert Alert :{exception.Message}\n{additionalMessage}");
            DeltaUserDialogs.HideLoading();
            // Here the report is sent before the dialog is awaited, so reporting does not wait on
            // the user's answer.
            this.SendCrashLog(exception);
            return await DeltaUserDialogs.ConfirmAsync($"{exception.Message}\n{additionalMessage}",
                    Resources.ResourceManager.GetString("common_Error"));
        }

        public async Task<bool> ShowConfirmAlertAsync(NotResponseException exception, string additionalMessage = "")
        {
            // Only an empty string is replaced with common_TryAgain; a null additionalMessage is
            // kept.
            if(additionalMessage=="")
                additionalMessage = Resources.ResourceManager.GetString("common_TryAgain");
            Log.Error($"ShowConfirmAlert Alert :{exception.Message}\n{additionalMessage}");
            DeltaUserDialogs.HideLoading();
            this.SendCrashLog(exception);
            return await DeltaUserDialogs.ConfirmAsync($"{Resources.ResourceManager.GetString("sync_NotResponseException")}\n{additionalMessage}",
                   Resources.ResourceManager.GetString("common_Error"));
        }

        public async Task ShowAlertAsync(UnauthorizedException exception, string additionalMessage = "")
        {
            Log.Error($"ShowAlertAsync Alert :{exception.Message}\n{additionalMessage}");
            // Waits 500 ms before hiding the loading indicator and showing the alert.
            await Task.Delay(500); 
            DeltaUserDialogs.HideLoading();
            await DeltaUserDialogs.AlertAsync($"{ Resources.ResourceManager.GetString("sync_UnauthorizedException")}\n{additionalMessage}",
                Resources.ResourceManager.GetString("common_Error"));
            this.SendCrashLog(exception);
        }

        /// <summary>
        /// Does nothing unless sendCrashLog is true. Otherwise it attaches the tail of the app log
        /// as log.txt and reports the exception as a handled error through App Center's
        /// Crashes.TrackError, with no extra properties.
        /// </summary>
        public void SendCrashLog(System.Exception e)
        {
            if (sendCrashLog)
                try
                {
                    // This local Log is the ILog resolved from the MvvmCross container; inside
                    // this block it hides Serilog's static Log.
                    var Log = Mvx.IoCProvider.Resolve<ILog>();
                    var strbuild = Log.GetLog();
                    // Keeps only the last 5000 characters: a 7200-character log becomes
                    // Substring(2200), which is characters 2200 to 7199.
                    if (strbuild.Length > 5000)
                        strbuild = strbuild.Substring((strbuild.Length - 5000));
                    ErrorAttachmentLog attachment = ErrorAttachmentLog.AttachmentWithText(strbuild, "log.txt");
                    // Any exception from resolving, reading or reporting is swallowed, so
                    // SendCrashLog never throws into the alert methods.
                    Crashes.TrackError(e, null, attachment);
                }
                catch (System.Exception) { }
        }

    }
}
