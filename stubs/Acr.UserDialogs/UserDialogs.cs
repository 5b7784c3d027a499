// Stand-in for Acr.UserDialogs (not served): plain stand-in. Nothing is drawn; each dialog is recorded in UserDialogs.Shown
// and answered as a user who confirms: Alert completes, Confirm says yes, an action sheet picks its first button (else the
// destructive one, else cancel), a date prompt takes the offered date, a prompt answers with the text a test set.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public enum MaskType { None, Clear, Black, Gradient }

    public enum InputType { Default, Password }

    public enum iOSPickerStyle { Compact }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        int PercentComplete { get; set; }
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public class ToastConfig
    {
        public ToastConfig(string message) { Message = message; }
        public string Message { get; set; }
        public Color? BackgroundColor { get; set; }
        public Color? MessageTextColor { get; set; }
        public TimeSpan? Duration { get; set; }
    }

    public class DatePromptConfig
    {
        public string Title { get; set; }
        public bool IsCancellable { get; set; } = true;
        public DateTime? SelectedDate { get; set; }
        public DateTime? MinimumDate { get; set; }
        public DateTime? MaximumDate { get; set; }
        public iOSPickerStyle? iOSPickerStyle { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text) { Ok = ok; Text = text; }
        public bool Ok { get; }
        public string Text { get; }
        public string Value => Text;
    }

    public class DatePromptResult
    {
        public DatePromptResult(bool ok, DateTime selectedDate) { Ok = ok; SelectedDate = selectedDate; }
        public bool Ok { get; }
        public DateTime SelectedDate { get; }
        public DateTime Value => SelectedDate;
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null);
        Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null);
        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
        IDisposable Toast(ToastConfig cfg);
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
    }

    /// <summary>One dialog the app showed: its kind (Alert, Confirm, ActionSheet, Prompt, DatePrompt, Toast), title, message
    /// and the answer the stand-in gave.</summary>
    public class ShownDialog
    {
        public string Kind { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string[] Buttons { get; set; }
        public string Answer { get; set; }
        public override string ToString() => $"{Kind}: {Title} {Message} -> {Answer}";
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new StandInUserDialogs();

        /// <summary>Every dialog shown so far, oldest first (lock it while reading from another thread).</summary>
        public static List<ShownDialog> Shown { get; } = new List<ShownDialog>();

        /// <summary>Raised for each dialog as it is shown, e.g. for a host to print it.</summary>
        public static event Action<ShownDialog> DialogShown;

        /// <summary>What Confirm answers (a user who confirms: true).</summary>
        public static bool ConfirmAnswer { get; set; } = true;

        /// <summary>The text and OK of every prompt until changed; no text set: OK with empty text.</summary>
        public static string PromptText { get; set; }
        public static bool PromptOk { get; set; } = true;

        /// <summary>The button an action sheet picks; null: its first button, else the destructive one, else cancel.</summary>
        public static string ActionSheetAnswer { get; set; }

        /// <summary>The date a date prompt picks; null: the offered date (or today), kept within the minimum and maximum.</summary>
        public static DateTime? DateAnswer { get; set; }

        /// <summary>Whether ShowLoading's overlay is up, and its title.</summary>
        public static bool IsLoading { get; internal set; }
        public static string LoadingTitle { get; internal set; }

        /// <summary>Android's call with the top-activity factory (or the activity); nothing is drawn, so it is kept only.</summary>
        public static void Init(Func<object> topActivityFactory) { TopActivityFactory = topActivityFactory; }
        public static void Init(object activity) { TopActivityFactory = () => activity; }
        public static Func<object> TopActivityFactory { get; private set; }

        internal static string Record(string kind, string title, string message, string answer, string[] buttons = null)
        {
            var shown = new ShownDialog { Kind = kind, Title = title, Message = message, Buttons = buttons, Answer = answer };
            lock (Shown) Shown.Add(shown);
            DialogShown?.Invoke(shown);
            return answer;
        }
    }

    public class StandInUserDialogs : IUserDialogs
    {
        sealed class Nothing : IDisposable { public void Dispose() { } }

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            UserDialogs.Record("Alert", title, message, okText ?? "OK");
            return new Nothing();
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            UserDialogs.Record("Alert", title, message, okText ?? "OK");
            return Task.CompletedTask;
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            var ok = UserDialogs.ConfirmAnswer;
            UserDialogs.Record("Confirm", title, message, ok ? okText ?? "OK" : cancelText ?? "Cancel");
            return Task.FromResult(ok);
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var answer = UserDialogs.ActionSheetAnswer
                ?? (buttons != null && buttons.Length > 0 ? buttons[0] : !string.IsNullOrEmpty(destructive) ? destructive : cancel);
            return Task.FromResult(UserDialogs.Record("ActionSheet", title, null, answer, buttons));
        }

        public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null)
        {
            var result = new PromptResult(UserDialogs.PromptOk, UserDialogs.PromptText ?? "");
            UserDialogs.Record("Prompt", title, message, result.Ok ? (inputType == InputType.Password ? "***" : result.Text) : cancelText ?? "Cancel");
            return Task.FromResult(result);
        }

        public Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null)
        {
            var date = UserDialogs.DateAnswer ?? config.SelectedDate ?? DateTime.Today;
            if (config.MinimumDate.HasValue && date < config.MinimumDate.Value) date = config.MinimumDate.Value;
            if (config.MaximumDate.HasValue && date > config.MaximumDate.Value) date = config.MaximumDate.Value;
            UserDialogs.Record("DatePrompt", config.Title, null, date.ToString("s"));
            return Task.FromResult(new DatePromptResult(true, date));
        }

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null) => Toast(new ToastConfig(title) { Duration = dismissTimer });

        public IDisposable Toast(ToastConfig cfg)
        {
            UserDialogs.Record("Toast", null, cfg.Message, null);
            return new Nothing();
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            UserDialogs.LoadingTitle = title;
            UserDialogs.IsLoading = true;
        }

        public void HideLoading()
        {
            UserDialogs.IsLoading = false;
            UserDialogs.LoadingTitle = null;
        }

        public IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var progress = new ProgressDialog { Title = title };
            if (show) progress.Show();
            return progress;
        }

        class ProgressDialog : IProgressDialog
        {
            public string Title { get; set; }
            public int PercentComplete { get; set; }
            public bool IsShowing { get; private set; }
            public void Show() { IsShowing = true; }
            public void Hide() { IsShowing = false; }
            public void Dispose() { Hide(); }
        }
    }
}
