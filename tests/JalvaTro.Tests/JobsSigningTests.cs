/*
 * Exercises fetching, signing and uploading a daily log day's report against the fixture's
 * in-process server, along with signature setup in the signature manager. A test first reaches a
 * fixed day by stepping the daily log backwards, then drives the app's commands and checks started
 * intents, shown dialogs and the server store. Signature setup goes through the menu: file picker
 * and prompt stubs are preloaded so certificate selection reads a freshly generated .pfx, and a
 * stroke is drawn on the pad before it is confirmed. KeepSignatureState snapshots the settings,
 * password and files that setup changes, and ForgetSigning clears the day's server-side signatures
 * and report. Together they let each test leave the shared fixture as it found it.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Views;
using GalroVan.Core.Classes;
using JalvaTro.Core.Classes;
using JalvaTro.Core.ViewModels;
using MvvmCross;
using MvvmCross.Plugin.File;
using Plugin.Settings.Abstractions;
using Xamarin.Essentials;
using Xunit;

namespace JalvaTro.Tests
{
    /// <summary>
    /// Every test in the "app" collection gets the same AppFixture and runs one after another,
    /// which is why each test puts back what it changes.
    /// </summary>
    [Collection("app")]
    public class JobsSigningTests
    {
        /// <summary>
        /// Used both to protect the exported .pfx and as the text the stubbed prompt answers, so
        /// certificate selection can open the file; one test also expects it in secure storage
        /// afterwards.
        /// </summary>
        const string Password = "jobs3-secret";
        readonly AppFixture app;

        public JobsSigningTests(AppFixture app) { this.app = app; }

        /// <summary>
        /// Resolved on every access rather than cached, so it reflects the state object the
        /// container currently holds.
        /// </summary>
        static JalvaTroState State => Mvx.IoCProvider.Resolve<JalvaTroState>();

        static string StoredCertificate
        {
            // The certificate file the signature manager keeps; tests read, delete and restore it
            // directly.
            get { var fs = Mvx.IoCProvider.Resolve<IMvxFileStore>(); return fs.PathCombine(fs.NativePath("Signatures"), "DefaultSignature.pfx"); }
        }

        static string StoredSignatureImage
        {
            get { var fs = Mvx.IoCProvider.Resolve<IMvxFileStore>(); return fs.PathCombine(fs.NativePath("Signatures"), "DefaultSignature.jpg"); }
        }

        /// <summary>Keeps what setting up a signature changes (certificate and image files, password, certificate mode); the returned call puts it back.</summary>
        static Func<Task> KeepSignatureState()
        {
            var settings = Mvx.IoCProvider.Resolve<ISettings>();
            // Defaults to true when the setting has never been written, so restoring writes an
            // explicit value in that case.
            var mode = settings.GetValueOrDefault("signature_DefaultCertificate", true);
            // A missing password becomes an empty string, so restore writes an empty value instead
            // of leaving the test's password behind.
            var password = SecureStorage.GetAsync("signature_Certpwd").Result ?? "";
            // Each file maps to its bytes, or to null when it does not exist; on restore null
            // means delete, so files created only by the test are removed.
            var files = new[] { StoredCertificate, StoredSignatureImage }.ToDictionary(f => f, f => File.Exists(f) ? File.ReadAllBytes(f) : null);
            return async () =>
            {
                settings.AddOrUpdateValue("signature_DefaultCertificate", mode);
                await SecureStorage.SetAsync("signature_Certpwd", password);
                foreach (var f in files)
                    if (f.Value == null) File.Delete(f.Key); else File.WriteAllBytes(f.Key, f.Value);
            };
        }

        /// <summary>A self-signed certificate with its key, exported as a password-protected .pfx file.</summary>
        static string MakePfx()
        {
            // The certificate's common name is what the manager later shows as CertificateName
            // ("Jobs3 Signer" in the assertions).
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=Jobs3 Signer", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Validity starts a day back, so the certificate is already valid when used right
            // away, and runs a year ahead.
            using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            // A fresh GUID name in the temp folder keeps repeated calls from colliding; the caller
            // deletes the file.
            var path = Path.Combine(Path.GetTempPath(), "jobs3-" + Guid.NewGuid().ToString("N") + ".pfx");
            // PKCS#12 export carries the private key with the certificate, encrypted with
            // Password.
            File.WriteAllBytes(path, cert.Export(X509ContentType.Pkcs12, Password));
            return path;
        }

        static async Task<T> Opened<T>(AppFixture app, Func<Task> open) where T : class, MvvmCross.ViewModels.IMvxViewModel => await JobsDocumentTests.Opened<T>(app, open);

        /// <summary>The signature manager through the menu; own certificate chosen from a .pfx with its password, a signature drawn on the pad.</summary>
        async Task<SignatureManagerViewModel> SetUpSignature()
        {
            var manager = await Opened<SignatureManagerViewModel>(app, () => app.Shown<MenuViewModel>().SignatureManagerCommand.ExecuteAsync());
            // Own mode comes first because in default mode SelectCertificateEnabled is false, as
            // the mode test asserts.
            manager.SetOwnCertificateModeCommand.Execute();
            var pfx = MakePfx();
            FilePicker.PickedFilePath = pfx;
            UserDialogs.PromptText = Password;
            // The finally clears both stubs and deletes the temp file even if selection throws, so
            // later tests neither pick this file nor answer prompts with this password.
            try
            {
                await manager.SelectCertificate.ExecuteAsync();
            }
            finally
            {
                FilePicker.PickedFilePath = null;
                UserDialogs.PromptText = null;
                File.Delete(pfx);
            }

            // Assigned inside the open callback so the draw command's task can be awaited once the
            // pad has been confirmed.
            Task draw = null;
            var pad = await Opened<PadSignatureViewModel>(app, () => draw = manager.DrawSignature.ExecuteAsync());
            // The last shown entry for this view model gives the Android fragment behind the pad.
            var padView = (JalvaTro.Droid.Fragments.DailyLog.PadSignatureView)app.Presenter.Shown.Last(s => s.ViewModel == pad).View;
            var surface = padView.FindViewById<JalvaTro.Droid.AlbetiaControls.SignaturePadView>(JalvaTro.Droid.Resource.Id.signaturePad);
            // Laid out at 300 by 120 so every touch point below, from (10,60) to (290,100), falls
            // inside the surface.
            surface.Layout(0, 0, 300, 120);
            // Down, Move, Up makes one stroke, so the pad has a drawn signature to hand back.
            foreach (var (action, x, y) in new[] { (MotionEventActions.Down, 10f, 60f), (MotionEventActions.Move, 150f, 20f), (MotionEventActions.Up, 290f, 100f) })
                surface.OnTouchEvent(MotionEvent.Obtain(0, 0, action, x, y, 0));
            // Confirms through the fragment's OK menu item, the same path a tap on it takes.
            padView.OnOptionsItemSelected(padView.OptionsMenu.FindItem(JalvaTro.Droid.Resource.Id.action_ok));
            await draw;
            return manager;
        }

        /// <summary>The daily log moved back to that day through its day-minus button.</summary>
        static async Task GoToDay(DailyLogFragmentViewModel log, DateTime day)
        {
            // Only moves backwards one day per execution, so the state date must start on or after
            // the target day.
            while (State.Date > day)
                log.DayMinusClick.Execute(null);
            await AppFixture.WaitUntil(() => State.Date == day);
        }

        /// <summary>Takes away what signing a day leaves on the server (signatures, stored report).</summary>
        void ForgetSigning(DateTime day)
        {
            // Takes the store's Sync lock, as the other store accesses in these tests do, so the
            // removal does not interleave with other users of the store.
            lock (app.Server.Store.Sync)
            {
                // The day lookup can give null when the server holds no record of it; the
                // null-conditional call then skips clearing.
                app.Server.Store.Day(State.Diary.Id, day, false)?.Signatures.Clear();
                // Report key has the form daily-report/<diary id>/<day as yyyy-MM-dd>, matching
                // what the tests check after fetching or signing.
                app.Server.Store.Reports.Remove($"daily-report/{State.Diary.Id}/{day:yyyy-MM-dd}");
            }
        }

        /// <summary>
        /// Same day the other-entry tests use, so data from JobsOtherEntryTests.ArrangeThread lands
        /// on it.
        /// </summary>
        static readonly DateTime Day = JobsOtherEntryTests.Day;

        [Fact]
        public async Task TheDaysReportIsFetchedAndHandedToTheDocumentViewer()
        {
            await app.OnUiThread();
            var log = await JobsDocumentTests.OpenDiary(app);
            await GoToDay(log, Day);
            // Counting intents started before the download means only those this test causes are
            // inspected.
            var started = Instrumentation.Instance.StartedIntents.Count;
            try
            {
                await log.DownloadDayClick.ExecuteAsync();

                // The expected name is the resource prefix, the diary id, an underscore, the day
                // as yyyy-MM-dd and ".pdf".
                var fileName = CoreResourceManager.GetResourceString("dailyLog_DownloadDiaryDayPrefix") + State.Diary.Id + "_" + Day.ToString("yyyy-MM-dd") + ".pdf";
                var view = Assert.Single(Instrumentation.Instance.StartedIntents.Skip(started));
                Assert.Equal(Android.Content.Intent.ActionView, view.Action);
                Assert.Equal("application/pdf", view.Type);
                // The intent URI carries the name percent-escaped, so the comparison escapes it
                // too.
                Assert.EndsWith(Uri.EscapeDataString(fileName), view.Data.ToString());
                var pdf = File.ReadAllBytes(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fileName));
                // The saved file must begin with the four ASCII bytes "%PDF" that start a PDF.
                Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
                Assert.True(app.Server.Store.Reports.ContainsKey($"daily-report/{State.Diary.Id}/{Day:yyyy-MM-dd}"));
            }
            finally
            {
                ForgetSigning(Day);
            }
        }

        [Fact]
        public async Task TheDaysReportIsSignedWithTheCertificateAndSignatureImageAndUploaded()
        {
            await app.OnUiThread();
            // Snapshot taken before sign-in and setup so the finally can restore everything the
            // signature setup writes.
            var restore = KeepSignatureState();
            try
            {
                await app.SignedInHome();
                var manager = await SetUpSignature();
                // OK saves the manager's choices, which signing then reads.
                await manager.DoButtonOKClick();
                var log = await JobsDocumentTests.OpenDiary(app);
                await GoToDay(log, Day);
                Task signing = null;
                // The sign command's task is captured and awaited after OK, so the whole flow,
                // including upload, finishes before the store is checked.
                var sign = await Opened<SignDayViewModel>(app, () => signing = log.SignDiaryDayCommand.ExecuteAsync());
                // CanSign is awaited rather than read at once because it turns true only after the
                // sign dialog has opened.
                await AppFixture.WaitUntil(() => sign.CanSign);
                await sign.ButtonOKClick.ExecuteAsync();
                await signing;

                var uploaded = app.Server.Store.Reports[$"daily-report/{State.Diary.Id}/{Day:yyyy-MM-dd}"];
                // A signed PDF carries a /ByteRange entry in its signature dictionary, so its
                // presence shows the uploaded report was signed.
                Assert.Contains("/ByteRange", System.Text.Encoding.ASCII.GetString(uploaded));
                Assert.Single(app.Server.Store.Day(State.Diary.Id, Day, false).Signatures);
            }
            finally
            {
                ForgetSigning(Day);
                await restore();
            }
        }

        [Fact]
        public async Task WithoutACertificateSigningSendsTheUserToTheSignatureManager()
        {
            await app.OnUiThread();
            var log = await JobsDocumentTests.OpenDiary(app);
            await GoToDay(log, Day);
            var restore = KeepSignatureState();
            // Deleting the stored certificate after the snapshot leaves signing with no
            // certificate; restore writes it back.
            File.Delete(StoredCertificate);
            var dialogs = UserDialogs.Shown.Count;
            try
            {
                Task signing = null;
                var sign = await Opened<SignDayViewModel>(app, () => signing = log.SignDiaryDayCommand.ExecuteAsync());
                Assert.False(sign.CanSign);
                // With no certificate, OK leads into the signature manager instead of signing.
                var manager = await Opened<SignatureManagerViewModel>(app, () => sign.ButtonOKClick.ExecuteAsync());
                await signing;
                // Reads the shared dialog list under its lock, looking only at dialogs added since
                // the count taken above.
                lock (UserDialogs.Shown)
                    Assert.Contains(UserDialogs.Shown.Skip(dialogs), d => d.Message == CoreResourceManager.GetResourceString("signatureManager_CertificateNotSet"));
                // A day the server never recorded counts as having no signatures.
                Assert.Empty(app.Server.Store.Day(State.Diary.Id, Day, false)?.Signatures ?? new());
                await manager.DoButtonCancelClick();
            }
            finally
            {
                ForgetSigning(Day);
                await restore();
            }
        }

        [Fact]
        public async Task OwnCertificateAndADrawnSignatureAreStoredAndDefaultCertificateModeCanBeChosen()
        {
            await app.OnUiThread();
            var restore = KeepSignatureState();
            await app.SignedInHome();
            try
            {
                var manager = await SetUpSignature();
                Assert.True(manager.CertificateLoaded);
                Assert.Equal("Jobs3 Signer", manager.CertificateName);
                Assert.True(manager.SignatureImageLoaded);
                Assert.True(File.Exists(StoredCertificate));
                Assert.Equal(Password, await SecureStorage.GetAsync("signature_Certpwd"));

                // Switching to default mode disables selection and shows the resource name;
                // switching back shows the loaded certificate again, so the mode switch keeps the
                // own certificate.
                manager.SetDefaultCertificateModeCommand.Execute();
                Assert.False(manager.SelectCertificateEnabled);
                Assert.Equal(CoreResourceManager.GetResourceString("signatureManager_UseSytaliaCertificateSign"), manager.CertificateName);
                manager.SetOwnCertificateModeCommand.Execute();
                Assert.True(manager.SelectCertificateEnabled);
                Assert.Equal("Jobs3 Signer", manager.CertificateName);
                await manager.DoButtonOKClick();
            }
            finally
            {
                await restore();
            }
        }

        [Fact]
        public async Task OfflineTheDaysReportIsNotFetchedAndTheUserIsTold()
        {
            await app.OnUiThread();
            var log = await JobsDocumentTests.OpenDiary(app);
            await GoToDay(log, Day);
            var started = Instrumentation.Instance.StartedIntents.Count;
            var dialogs = UserDialogs.Shown.Count;
            // Simulated disconnect, turned back on in the finally even if the download throws, so
            // later tests run online.
            Plugin.Connectivity.CrossConnectivity.SetConnected(false);
            try
            {
                await log.DownloadDayClick.ExecuteAsync();
            }
            finally
            {
                Plugin.Connectivity.CrossConnectivity.SetConnected(true);
            }
            lock (UserDialogs.Shown)
                Assert.Contains(UserDialogs.Shown.Skip(dialogs), d => d.Message == JalvaTro.Core.Properties.Resources.sync_CanNotInOffline);
            // An unchanged intent count shows no document viewer was started.
            Assert.Equal(started, Instrumentation.Instance.StartedIntents.Count);
        }

        [Fact]
        public async Task SigningIsOfferedOnAWorkingDayWithDataAndNotOnceTheProjectIsFinished()
        {
            await app.OnUiThread();
            var log = await JobsDocumentTests.OpenDiary(app);
            await GoToDay(log, Day);
            // The other-entries page is opened because its refresh command is what later pulls the
            // arranged data.
            var other = await JobsDocumentTests.SectionPage<OtherDailyLogViewModel>(app);
            await AppFixture.WaitUntil(() => log.Day?.Date == Day);
            // The day starts without data, so signing is not offered.
            Assert.False(log.Day.HasAnyData);
            Assert.False(log.SignDayVisibility);

            // Adds entries for the day on the server store; the returned value is handed to Forget
            // in the finally to remove them.
            var thread = JobsOtherEntryTests.ArrangeThread(app.Server.Store);
            var project = app.Server.Store.Projects.Single(p => p.Name == "Riverside Apartments");
            try
            {
                await other.ForceRefreshCommand.ExecuteAsync();
                await AppFixture.WaitUntil(() => log.Day?.Date == Day && log.Day.HasAnyData);
                Assert.True(log.SignDayVisibility);

                // Changes the project on the server to the value this test treats as finished;
                // reopening the diary makes the app read it again.
                project.SytaliaActivityFinishMode = 1;
                log = await JobsDocumentTests.OpenDiary(app);
                await GoToDay(log, Day);
                await JobsDocumentTests.SectionPage<OtherDailyLogViewModel>(app);
                await AppFixture.WaitUntil(() => log.Day?.Date == Day && log.Day.HasAnyData);
                Assert.False(log.SignDayVisibility);
            }
            finally
            {
                // Reset to null so later tests see the project as they found it.
                project.SytaliaActivityFinishMode = null;
                JobsOtherEntryTests.Forget(app.Server.Store, thread);
            }
        }
    }
}
