/*
 * Lets the user sign a daily report PDF with a stored certificate and signature image, then
 * returns the signed stream to the caller through navigation. Prepare receives the report stream
 * and keeps a copy for preview. Initialize then loads the certificate and image from the
 * Signatures folder and fills the signer details from the diary's authorized person.
 * CertificateLoaded, SignatureImageLoaded and CanSign are computed from the loaded objects. The OK
 * command builds a DeltaSignature from these values and hands it, with the report stream, to
 * PdfSigner; a missing certificate or image instead sends the user to SignatureManagerViewModel.
 */
using GalroVan.Core.Helpers;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.Modules.Weather;
using JalvaTro.Core.Services;
using JalvaTro.Core.Utils;
using JalvaTro.Core.ViewModels.DailyLog;
using JalvaTro.Core.ViewModels.DailyLog.Weather;
using JalvaTro.Core.Properties;
using JalvaTro.Data;
using JalvaTro.Data.Models.Sync;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using MvvmCross;
using Syncfusion.Pdf.Security;
using Syncfusion.Pdf.Graphics;
using MvvmCross.Plugin.File;

namespace JalvaTro.Core.ViewModels
{
    [MvvmCross.Preserve]
    public class SignDayViewModel : BaseViewModel<Stream, Stream>
    {
        /// <summary>
        /// Expiry of the loaded certificate; set to DateTime.MinValue when loading fails.
        /// </summary>
        private DateTime _CertificateValidTo;
        private string _SignatureContactInfo;
        private string _SignatureLocationInfo;
        private string _SignatureReasonInfo;
        private string _SignatureNameInfo;
        private string _CertificatePassword;
        public Stream DailyReportStream { get; set; }
        public Stream DailyReportPreviewStream { get; set; }
        MvvmCross.Commands.IMvxAsyncCommand _ShowPDFCommand;
        
        /// <summary>
        /// Set when OK starts so repeated taps are ignored; it is cleared only when signing throws,
        /// so the user can try again.
        /// </summary>
        bool SigningInProcess = false;
        private IDiaryService diaryService;
        private JalvaTroState JalvaTroState;
        private IMvxFileStore FileStore;
        private IDocumentViewer DocumentViewer;
        
        private JalvaTro.Core.ApiService.Auth.IAuthCredential AuthCredential;
        private ISettings AppSettings;
        private PdfCertificate _Certificate;
        /// <summary>
        /// Starts empty; it becomes the certificate subject, or the "no_results" resource text when
        /// loading fails.
        /// </summary>
        private string _CertificateName = "";
        private JalvaTro.Core.Services.IDeltaUserDialogService deltaUserDialogService;
        private const string SignatureFolder = "Signatures";
        private const string CacheFolder = "cache";
        private const string DefaultCertificateFile = "DefaultSignature.pfx";
        private const string DefaultSignatureImage = "DefaultSignature.jpg";
        /// <summary>
        /// A public field rather than a property, so assigning it raises no change notification;
        /// ViewAppeared raises one by name instead.
        /// </summary>
        public PdfBitmap SignatureImage;

        public SignDayViewModel(
            IMvxNavigationService navigationService, 
            IMvxLogProvider logProvider,
            IMvxFileStore fileStore,
            IDocumentViewer documentViewer,
            JalvaTro.Core.ApiService.Auth.IAuthCredential authCredential,
            ISettings appSettings,
            JalvaTroState jalvaTroState,
            IDiaryService diaryService,
            JalvaTro.Core.Services.IDeltaUserDialogService deltaUserDialogService)
            : base(navigationService, logProvider)
        {
            FileStore = fileStore;
            DocumentViewer = documentViewer;
            AuthCredential = authCredential;
            AppSettings = appSettings;
            JalvaTroState = jalvaTroState;

            this.diaryService = diaryService;
            this.deltaUserDialogService = deltaUserDialogService;
            // Settings give the first values for the signer details, and the reason falls back to
            // a localized default. Initialize later overwrites contact and reason from the
            // authorized person, or clears them if that lookup fails.
            SignatureContactInfo = AppSettings.GetValueOrDefault("signature_ContactInfo", "");
            SignatureLocationInfo = AppSettings.GetValueOrDefault("signature_SignatureLocationInfo", "");
            SignatureReasonInfo = AppSettings.GetValueOrDefault("signature_SignatureReasonInfo", GetResourceString("signatureManager_SignatureReason"));
            // An empty password here makes Initialize try secure storage under the same key.
            _CertificatePassword = AppSettings.GetValueOrDefault("signature_Certpwd", "");
        }

        public override void Prepare(Stream parameter)
        {
            base.Prepare();

            DailyReportStream = parameter;
            // The report is copied into a separate MemoryStream so the preview command and the
            // signer do not share one stream.
            DailyReportPreviewStream = new MemoryStream();
            DailyReportStream.CopyTo(DailyReportPreviewStream);
        }

        public override async Task Initialize()
        {
            // The folder is created first so the existence checks below run against a directory
            // that is there.
            FileStore.EnsureFolderExists(FileStore.NativePath(SignatureFolder));
            string filePath = FileStore.PathCombine(FileStore.NativePath(SignatureFolder), DefaultCertificateFile);

            // With no certificate file, Certificate stays null and CertificateLoaded is false.
            if (FileStore.Exists(filePath))
            {
                try
                {
                    if (_CertificatePassword == "") _CertificatePassword = await SecureStorage.GetAsync("signature_Certpwd") ?? "";
                    Stream fileStream = FileStore.OpenRead(filePath);
                    // The password comes from settings, else from secure storage, else is empty;
                    // a wrong password ends up in the catch below.
                    Certificate = new PdfCertificate(fileStream, _CertificatePassword);
                    fileStream.Dispose();
                    // The Certificate setter has already copied these values; here the name goes
                    // straight to the field, so no extra change is raised for CertificateName.
                    _CertificateName = Certificate.SubjectName;
                    _CertificateValidTo = Certificate.ValidTo;
                }
                catch
                {
                    // Any failure leaves no certificate, a placeholder name and the minimum date,
                    // so CanSign is false.
                    _CertificateName = GetResourceString("no_results");
                    _CertificateValidTo = DateTime.MinValue;
                    Certificate = null;
                }
                // CertificateLoaded is computed and has no notification of its own, so the view is
                // told to read it again after the certificate changes.
                await RaisePropertyChanged("CertificateLoaded");
            }
            string filePathSignatureImage = FileStore.PathCombine(FileStore.NativePath(SignatureFolder), DefaultSignatureImage);
            if (FileStore.Exists(filePathSignatureImage))
            {
                try
                {
                    Stream imageStream = FileStore.OpenRead(filePathSignatureImage);
                    // A missing or unreadable image leaves SignatureImage null, which blocks
                    // signing in DoButtonOKClick.
                    SignatureImage = new PdfBitmap(imageStream);
                    imageStream.Dispose();
                }
                catch (Exception ex)
                {
                    SignatureImage = null;
                }

            }
            try
            {
                // Signer details come from the diary's authorized person for the logged-in user
                // and replace the values read from settings.
                var AuthorizedPerson = await diaryService.GetCurrentLoggedAuthorizedPerson(JalvaTroState.Diary);
                SignatureContactInfo = AuthorizedPerson.ProjectMemberEmail;
                SignatureReasonInfo = AuthorizedPerson.PersonRoleName;
                SignatureNameInfo = AuthorizedPerson.PersonMemberName;
            }
            catch(Exception ex)
            {
                // On failure contact and reason are cleared and only the message is logged, so the
                // screen still opens.
                SignatureContactInfo = "";
                SignatureReasonInfo = "";
                _log.Error("GetAuthorizedPerson error "+ ex.Message);
            }
            // Base initialization runs last, after the certificate, image and signer details are
            // in place.
            await base.Initialize();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // SignatureImage is a field without notification, so the view is asked to refresh it
            // each time it appears.
            RaisePropertyChanged("SignatureImage");
        }


        public PdfCertificate Certificate
        {
            get { return _Certificate; }
            set
            {
                // A non-null certificate also updates the displayed name and expiry; setting null
                // leaves both as they were.
                SetProperty(ref _Certificate, value);
                if (Certificate != null)
                {
                    CertificateName = Certificate.SubjectName;
                    _CertificateValidTo = Certificate.ValidTo;
                }
            }
        }
        public bool CertificateLoaded
        {
            get
            {
                // A certificate object whose Version is 0 or less does not count as loaded.
                return Certificate != null && Certificate.Version > 0;
            }
        }
        public bool SignatureImageLoaded
        {
            get
            {
                return SignatureImage != null;
            }
        }

        public string CertificateName
        {
            get
            {
                return _CertificateName;
            }
            set
            {
                SetProperty(ref _CertificateName, value);
            }
        }

        public bool CanSign
        {
            get
            {
                // Both the image and the certificate are needed; DoButtonOKClick checks them
                // separately so it can show the matching message.
                return SignatureImageLoaded && CertificateLoaded;
            }
        }

        public bool ReasonMode
        {
            get
            {
                // Always true, so DoButtonOKClick always takes the branch that writes contact,
                // location, name and reason into the signature.
                return true;
            }
        }

        public bool DefaultCertificateMode
        {
            get
            {
                // Read from settings on every get; nothing in this class sets it.
                return AppSettings.GetValueOrDefault("signature_DefaultCertificate", false);
            }
        }

        public string SignatureImagePath
        {
            get
            {
                return FileStore.PathCombine(FileStore.NativePath(SignatureFolder), DefaultSignatureImage);
            }
        }

        public string SignatureContactInfo
        {
            get
            {
                return _SignatureContactInfo;
            }
            set
            {
                SetProperty(ref _SignatureContactInfo, value);
            }
        }
        public string SignatureLocationInfo
        {
            get
            {
                return _SignatureLocationInfo;
            }
            set
            {
                SetProperty(ref _SignatureLocationInfo, value);
            }
        }
        public string SignatureReasonInfo
        {
            get
            {
                return _SignatureReasonInfo;
            }
            set
            {
                SetProperty(ref _SignatureReasonInfo, value);
            }
        }

        public string SignatureNameInfo
        {
            get
            {
                return _SignatureNameInfo;
            }
            set
            {
                SetProperty(ref _SignatureNameInfo, value);
            }
        }
       

        public Stream SignatureImageStream
        {
            get
            {
                try
                {

                    // Each get reads the file again and returns a new MemoryStream, which the
                    // caller owns. It returns null when the file is missing or reading throws.
                    if (FileStore.TryReadBinaryFile(SignatureImagePath, out byte[] data))
                        return new MemoryStream(data);
                    else
                        return null;
                }
                catch
                {
                    return null;
                }
            }
        }

        public IMvxAsyncCommand ShowPDFCommand
        {
            get
            {
                // Created once and reused; it previews the copy made in Prepare, not the stream
                // that gets signed.
                _ShowPDFCommand = _ShowPDFCommand ?? new MvxAsyncCommand(async () =>
                {
                    await DocumentViewer.ShowDocumentStreamAsync(DailyReportPreviewStream, "pdfpreview.pdf", "application/pdf");

                });
                return _ShowPDFCommand;
            }
        }

        public IMvxAsyncCommand ButtonOKClick
        {
            get
            {
                // A new command is created on every get, so double execution is stopped by
                // SigningInProcess instead.
                return new MvxAsyncCommand(async () =>
                {
                    await DoButtonOKClick();
                });
            }
        }

        public IMvxCommand ButtonCancelClick
        {
            get
            {
                return new MvxCommand(() =>
                {
                    DoButtonCancelClick();
                });
            }
        }

        public async Task DoButtonOKClick()
        {
            if (SigningInProcess) return;
            SigningInProcess = true;
            if (!CertificateLoaded)
            {
                // With no certificate, the user is told, this screen closes with no result and the
                // signature manager opens so one can be set.
                await DeltaUserDialogs.AlertAsync(GetResourceString("signatureManager_CertificateNotSet"));
                await NavigationService.Close(this, null);
                await NavigationService.Navigate<SignatureManagerViewModel>();
            }
            else if (!SignatureImageLoaded)
            {
                await DeltaUserDialogs.AlertAsync(GetResourceString("signatureManager_SignatureNotSet"));
                await NavigationService.Close(this, null);
                await NavigationService.Navigate<SignatureManagerViewModel>();
            }
            else {
                try
                {
                    DeltaSignature Signature = null;
                    if (ReasonMode)
                    {
                        // The reason written into the PDF joins name and role; for example, name
                        // "N" and role "R" give "N (R)".
                        Signature = new DeltaSignature()
                        {
                            Certificate = Certificate,
                            SignatureImage = SignatureImage,
                            SignatureContactInfo = _SignatureContactInfo,
                            SignatureLocationInfo = _SignatureLocationInfo,
                            SignatureNameInfo = _SignatureNameInfo,
                            SignatureReasonInfo = $"{_SignatureNameInfo} ({_SignatureReasonInfo})"
                        };
                    }
                    else
                    {
                        Signature = new DeltaSignature()
                        {
                            Certificate = Certificate,
                            SignatureImage = SignatureImage,
                            SignatureContactInfo = "",
                            SignatureLocationInfo = "",
                            SignatureReasonInfo = ""
                        };
                    }
                    // The report stream from Prepare is signed, and the signed stream is the
                    // navigation result handed back to whoever opened this screen.
                    Stream PdfStream = JalvaTro.Core.ViewModels.DailyLog.Signature.PdfSigner.SignPdf(DailyReportStream, Signature);
                    await NavigationService.Close(this, PdfStream);
                }
                catch (Exception e)
                {
                    // Clearing the flag lets the user press OK again after the error alert.
                    SigningInProcess = false;
                    await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(e, "");
                }
            }
        }
        public Task<bool> DoButtonCancelClick()
        {
            // Closing with null tells the caller that no signed document was produced.
            return NavigationService.Close(this, null);
        }
    }
}
