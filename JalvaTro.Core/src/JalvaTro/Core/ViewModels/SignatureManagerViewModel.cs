/*
 * Keeps the settings for signing PDF documents and applies them in SignPdf: which certificate to
 * use, the handwritten signature image, and the contact, location and reason texts. Flags and
 * texts persist in the app settings store. The certificate file and the signature image live in a
 * local "Signatures" folder, and the certificate password lives in secure storage. Prepare
 * restores this state when the screen opens, and the commands let the user pick a .pfx with a
 * password, pick or draw an image, or switch modes; each replaces the stored file and raises
 * change notifications for the view. SignPdf reads SignatureImage sizes, so an image must be
 * loaded before it runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Media.Abstractions;
using MvvmCross.ViewModels;
using MvvmCross.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.File;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Security;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Graphics;
using MvvmCross;
using Acr.UserDialogs;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.ApiService.Auth;
using Plugin.Settings.Abstractions;
using Xamarin.Essentials;
using JalvaTro.Core.Classes;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;


namespace JalvaTro.Core.ViewModels
{
	public class SignatureManagerViewModel : BaseViewModel
	{
		// Private member variables
		private string _CertificateName = "";
		private DateTime _CertificateValidTo;
		/// <summary>
		/// The three signature texts are cached here and mirrored into settings by their setters.
		/// </summary>
		private string _SignatureContactInfo;
		private string _SignatureLocationInfo;
		private string _SignatureReasonInfo;
		/// <summary>
		/// Set from secure storage or from the password prompt, and passed to PdfCertificate when
		/// the stored file is parsed.
		/// </summary>
		private string _CertificatePassword;

		/// <summary>
		/// Filled lazily by the command properties, so each getter returns the same command
		/// instance after its first call.
		/// </summary>
		private IMvxAsyncCommand _SelectCertificateCommand;
		private IMvxAsyncCommand _SelectSignatureCommand;
		private IMvxAsyncCommand _DrawSignatureCommand;
		private IMvxAsyncCommand _GenerateSignatureCommand;

		private IMvxCommand _SetDefaultCertificateModeCommand;
		private IMvxCommand _SetOwnCertificateModeCommand;

		// --- Private member variables

		// Constructor
		public SignatureManagerViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider, IMvxFileStore fileStore, IDocumentViewer documentViewer, IAuthCredential authCredential,
		 ISettings appSettings)
		 :base(navigationService, logProvider)
		{
			// Dependencies are stored first because the lines below read AppSettings.
			FileStore = fileStore;
			DocumentViewer = documentViewer;
			AuthCredential = authCredential;
			AppSettings = appSettings;
			
			// These assignments go through the setters, which write the same values straight back
			// to settings. The reason falls back to a localized resource text when nothing is
			// stored.
			SignatureContactInfo = AppSettings.GetValueOrDefault("signature_ContactInfo", "");
			SignatureLocationInfo = AppSettings.GetValueOrDefault("signature_SignatureLocationInfo", "");
			SignatureReasonInfo = AppSettings.GetValueOrDefault("signature_SignatureReasonInfo", GetResourceString("signatureManager_SignatureReason"));
		}
		// --- Constructor

		// Attributes and Methods for Base ViewModel
		public override void Prepare()
		{
			base.Prepare();

			// check for conditions
			if (SigningViaExternalApp)
			{
				// Assigning true through the setter stores the flag again, resets the name and
				// expiry to the not-set state and raises the notifications. No certificate file is
				// read in this mode.
				SigningViaExternalApp = true;
			}
			else
			{
				if (DefaultCertificateMode)
				{
					// Default mode only shows a resource text and a fixed expiry; no certificate
					// file is read.
					SetDefaultCertificateModeCommand.Execute();
				}
				else
				{
					LoadStoredCertificate();
				}
			}
			// The saved image is loaded in every mode. A file that cannot be decoded leaves
			// SignatureImage null, so SignatureImageLoaded reports false.
			string signatureImageFilePath = FileStore.PathCombine(FileStore.NativePath(SignatureFolder), DefaultSignatureImage);
			if (FileStore.Exists(signatureImageFilePath))
			{
				try
				{
					Stream filestream = FileStore.OpenRead(signatureImageFilePath);
					SignatureImage = new PdfBitmap(filestream);
					filestream.Dispose();
				}
				catch (Exception)
				{
					SignatureImage = null;
				}
			}
		}

		/// <summary>
		/// Reads DefaultSignature.pfx from the Signatures folder with the stored password. A
		/// missing file or any parse failure gives the not-set name, DateTime.MinValue and a null
		/// Certificate. CertificateLoaded is raised only when the file existed.
		/// </summary>
		private void LoadStoredCertificate()
		{
			FileStore.EnsureFolderExists(FileStore.NativePath(SignatureFolder));
			string signatureFilePath = FileStore.PathCombine(FileStore.NativePath(SignatureFolder), DefaultCertificateFile);
			if (FileStore.Exists(signatureFilePath))
			{
				try
				{
					_CertificatePassword = ReadCertificatePassword();
					Stream fileStream = FileStore.OpenRead(signatureFilePath);
					Certificate = new PdfCertificate(fileStream, _CertificatePassword);
					fileStream.Dispose();
					CertificateName = Certificate.SubjectName;
					CertificateValidTo = Certificate.ValidTo;
				}
				catch (Exception)
				{
					CertificateName = GetResourceString("signatureManager_CertificateNotSet");
					CertificateValidTo = DateTime.MinValue;
					Certificate = null;
				}
				RaisePropertyChanged(() => CertificateLoaded);
			}
			else
			{
				CertificateName = GetResourceString("signatureManager_CertificateNotSet");
				CertificateValidTo = DateTime.MinValue;
				Certificate = null;
			}
		}

		/// <summary>
		/// Moves the password from plain settings into secure storage. A non-empty settings value
		/// is copied over, removed from settings and returned; otherwise the secure value is
		/// returned, or "" when none is stored. The async calls are blocked on so the synchronous
		/// LoadStoredCertificate can use the result.
		/// </summary>
		private string ReadCertificatePassword()
		{
			string storedPassword = AppSettings.GetValueOrDefault("signature_Certpwd", "");
			if (!string.IsNullOrEmpty(storedPassword))
			{
				SecureStorage.SetAsync("signature_Certpwd", storedPassword).GetAwaiter().GetResult();
				AppSettings.Remove("signature_Certpwd");
				return storedPassword;
			}
			return SecureStorage.GetAsync("signature_Certpwd").GetAwaiter().GetResult() ?? "";
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();
			// Re-raised so the view shows an image assigned in Prepare, before the view was bound.
			RaisePropertyChanged(() => SignatureImage);
		}
		// --- Attributes and Methods for Base ViewModel

		// Public attributes Properties
		public string CertificateName
		{
			get { return _CertificateName; }
			set { SetProperty (ref _CertificateName, value); }
		}

		public DateTime CertificateValidTo
		{
			get { return _CertificateValidTo; }
			set { SetProperty (ref _CertificateValidTo, value); }
		}

		/// <summary>
		/// Mode flags have no backing field: each get reads settings and each set writes them.
		/// ReasonMode defaults to false.
		/// </summary>
		public bool ReasonMode
		{
			get { return AppSettings.GetValueOrDefault("signature_ReasonMode", false); }
			set
			{
				AppSettings.AddOrUpdateValue("signature_ReasonMode", value);
				RaisePropertyChanged(() => ReasonMode);
			}
		}

		public bool DefaultCertificateMode
		{
			// Defaults to true when the key was never written, so a fresh install starts in
			// default-certificate mode.
			get { return AppSettings.GetValueOrDefault("signature_DefaultCertificate", true); }
			set
			{
				AppSettings.AddOrUpdateValue("signature_DefaultCertificate", value);
				RaisePropertyChanged(() => DefaultCertificateMode);
				// SelectCertificateEnabled is computed from this flag, so it is raised too.
				RaisePropertyChanged(() => SelectCertificateEnabled);
			}
		}

		public bool SelectCertificateEnabled
		{
			get { return !DefaultCertificateMode && !SigningViaExternalApp; }
		}

		public bool SigningViaExternalApp
		{
			get { return AppSettings.GetValueOrDefault("signature_SigningViaExternalApp", false); }
			set
			{
				AppSettings.AddOrUpdateValue("signature_SigningViaExternalApp", value);
				// True only resets the displayed certificate. False re-enters the current mode
				// through its command: default mode sets the fixed text, own mode reloads the
				// stored .pfx.
				if (value)
				{
					CertificateName = GetResourceString("signatureManager_CertificateNotSet");
					CertificateValidTo = DateTime.MinValue;
				}
				else
				{
					if (DefaultCertificateMode)
					{
						SetDefaultCertificateModeCommand.Execute();
					}
					else
					{
						SetOwnCertificateModeCommand.Execute();
					}
                }
				RaisePropertyChanged(() => SigningViaExternalApp);
				RaisePropertyChanged(() => NotSigningViaExternalApp);
				RaisePropertyChanged(() => SelectCertificateEnabled);
			}
		}

		/// <summary>
		/// Inverse flag for binding. Setting it runs the SigningViaExternalApp setter with all its
		/// side effects.
		/// </summary>
		public bool NotSigningViaExternalApp {
			get { return !SigningViaExternalApp; }
			set { SigningViaExternalApp = !value; }
		}

		public bool CertificateLoaded
		{
			// A parsed certificate with Version 0 counts as not loaded, the same test
			// SelectPfxCertificate uses to reject a file.
			get { return (Certificate != null && Certificate.Version > 0); }
		}

		public bool SignatureImageLoaded
		{
			get { return (SignatureImage != null); }
		}

		public string SignatureImagePath {
			// The same Signatures/DefaultSignature.jpg path that Prepare reads and
			// SetBitMapSignature writes.
			get { return FileStore.PathCombine(FileStore.NativePath(SignatureFolder), DefaultSignatureImage); }
		}

		public string SignatureContactInfo
		{
			get { return _SignatureContactInfo; }
			set
			{
				// Settings are written before SetProperty, so the value is persisted even when
				// unchanged.
				AppSettings.AddOrUpdateValue("signature_ContactInfo", value);
				SetProperty<string>(ref _SignatureContactInfo, value);
			}
		}

		public string SignatureLocationInfo
		{
			get { return _SignatureLocationInfo; }
			set
			{
				AppSettings.AddOrUpdateValue("signature_SignatureLocationInfo", value);
				SetProperty<string>(ref _SignatureLocationInfo, value);
			}
		}

		public string SignatureReasonInfo
		{
			get { return _SignatureReasonInfo; }
			set
			{
				AppSettings.AddOrUpdateValue("signature_SignatureReasonInfo", value);
				SetProperty<string>(ref _SignatureReasonInfo, value);
			}
		}
		// --- Public attributes Properties

		// Public Commands
		public IMvxCommand SetDefaultCertificateModeCommand
        {
			get
            {
				_SetDefaultCertificateModeCommand = _SetDefaultCertificateModeCommand ?? new MvxCommand(
					() =>
					{
						// This setter persists the flag and raises SelectCertificateEnabled. The
						// Certificate field is left as it is.
						DefaultCertificateMode = true;

						CertificateName = GetResourceString("signatureManager_UseSytaliaCertificateSign");
						CertificateValidTo = new DateTime(2023, 11, 5);
					});
				return _SetDefaultCertificateModeCommand;
			}
        }

		public IMvxCommand SetOwnCertificateModeCommand
        {
			get {
				_SetOwnCertificateModeCommand = _SetOwnCertificateModeCommand ?? new MvxCommand(
					() =>
					{
						// Clears the flag, then reloads the stored .pfx so the name and expiry
						// match the file on disk or the not-set state.
						DefaultCertificateMode = false;
                        LoadStoredCertificate();
					});
				return _SetOwnCertificateModeCommand;
			}
        }

		public Stream SignatureImageStream
		{
			get
			{
				try
				{
					// Reads the whole file into a new MemoryStream on every get. It returns null
					// when the file is missing or the read throws; the caller owns the stream.
					if (FileStore.TryReadBinaryFile(SignatureImagePath, out var SignatureAsBytes))
					{
						return new MemoryStream(SignatureAsBytes);
					}
					else
					{
						return null;
					}
				}
				catch
				{
					return null;
				}
			}
		}

		public IMvxAsyncCommand SelectCertificate
		{
			get
			{
				// Pick file, then prompt for the password, parse and store, then show the subject
				// and expiry. Any exception in these steps, such as a cancelled pick, wrong
				// extension or bad password, is toasted after a one-second delay and resets to the
				// not-set state. CertificateLoaded is raised on both paths.
				_SelectCertificateCommand = _SelectCertificateCommand ?? new MvxAsyncCommand (async () => {
					try
					{
						Stream fileStream	= await PickCertificateFile();
						Certificate			= await SelectPfxCertificate(fileStream);

						CertificateName = Certificate.SubjectName;
						CertificateValidTo = Certificate.ValidTo;
					}
					catch (Exception ex)
					{
						await Task.Delay(1000);
						DeltaUserDialogs.Toast(ex.Message);
						CertificateName = GetResourceString("signatureManager_CertificateNotSet");
						CertificateValidTo = DateTime.MinValue;
						Certificate = null;
					}
					// force certificate image to update at View
					await RaisePropertyChanged(() => CertificateLoaded);
				});
				return _SelectCertificateCommand;
			}
		}

		public IMvxAsyncCommand SelectSignature
		{
			get
			{
				_SelectSignatureCommand = _SelectSignatureCommand ?? new MvxAsyncCommand(async () => {
					try
					{
						// Same flow for the image: any failure, cancelling included, clears
						// SignatureImage and shows the message. SignatureImageLoaded is raised
						// either way.
						Stream jpgStream = await PickSignatureFile();
						SignatureImage = await SetBitMapSignature (jpgStream);
					}
					catch (Exception ex)
                    {
						SignatureImage = null;
						await Task.Delay(1000);
						await DeltaUserDialogs.ToastAsync(ex.Message);
					}
					RaisePropertyChanged(() => SignatureImageLoaded);
				});
				return _SelectSignatureCommand;
			}
		}

		public IMvxAsyncCommand DrawSignature
		{
			get
			{
				_DrawSignatureCommand = _DrawSignatureCommand ?? new MvxAsyncCommand(async () => {					
					// Awaits the stream returned by the pad screen. A null result leaves the
					// current image and its file unchanged.
					Stream pngStream = await NavigationService.Navigate<PadSignatureViewModel, JalvaTroState, Stream>(null);
					if (pngStream != null)
					{
						SignatureImage = await SetBitMapSignature (pngStream);
						RaisePropertyChanged(() => SignatureImageLoaded);
					}
				});
				return _DrawSignatureCommand;
			}
		}

		public IMvxAsyncCommand GenerateSignatureCommand
		{
			get
			{
				_GenerateSignatureCommand = _GenerateSignatureCommand ?? new MvxAsyncCommand(async() => {
					await DeltaUserDialogs.AlertAsync("aaaaaaaaaa");

					string signatureFilePath = FileStore.PathCombine (FileStore.NativePath (SignatureFolder), DefaultSignatureImage);
					Stream filestream = FileStore.OpenRead (signatureFilePath);

				});
				return _GenerateSignatureCommand;
			}
		}
		// --- Public Commands

		// Public Methods Methods
		public Stream SignPdf(Stream stream)
		{
			// This flag stays true only if the first signature field checked is still empty, or if
			// there are no signature fields. A signed field met before the empty one clears it, so a
			// document that already carries a signature gets an ordinary signature rather than a
			// certifying one.
			bool hasEmptySigField = true;
			// The signature is always placed on the last page of the document.
			PdfLoadedDocument loadedDocument = new PdfLoadedDocument(stream);
			PdfLoadedPage loadedPage = loadedDocument.Pages[loadedDocument.Pages.Count - 1] as PdfLoadedPage;
			PdfLoadedSignatureField signField = null;

			// Signature fields are walked in form order and the first one with no signature is
			// taken, so any later empty fields are left for further signers.
			foreach (PdfLoadedSignatureField field in loadedDocument.Form.Fields.OfType<PdfLoadedSignatureField>())
			{
				if (field.Signature == null)
				{
					signField = field;
					break;
				}
				hasEmptySigField = false;
			}

			if (hasEmptySigField)
			{
				// Saving with IncrementalUpdate off rewrites the whole file into a new stream.
				// Reopening that stream with IncrementalUpdate on makes the final Save append the
				// signature as an update to the rewritten file.
				loadedDocument.FileStructure.IncrementalUpdate = false;
				Stream trueFinalStream = new MemoryStream();
				loadedDocument.Save(trueFinalStream);
				loadedDocument.Close(true);

				loadedDocument = new PdfLoadedDocument(trueFinalStream);
				loadedDocument.FileStructure.IncrementalUpdate = true;
				loadedPage = loadedDocument.Pages[loadedDocument.Pages.Count - 1] as PdfLoadedPage;
				// After the reload the field found earlier belongs to the closed document, so it
				// is looked up again on the new one. This takes the first signature field, which
				// is the empty one the loop stopped on.
				signField = loadedDocument.Form.Fields.OfType<PdfLoadedSignatureField>().FirstOrDefault();
			}

			// Reached when every field is already signed, or when there are no signature fields:
			// then the flag stayed true, the reload ran and the lookup returned null.
			if (signField == null)
			{
				throw new Exception(GetResourceString("signatureManager_NotFoundEmptySignatureField"));
			}

			// The certificate, the chosen field and the last page are bound to the signature,
			// which is named "Signature".
			PdfSignature signature = new PdfSignature(loadedDocument, loadedPage, Certificate, "Signature", signField);
			SetSignatureInfo(signature);

			if (hasEmptySigField)
			{
				// A certifying signature is used only in the first-signature case; it permits
				// comments after signing.
				signature.DocumentPermissions = PdfCertificationFlags.AllowComments;
				signature.Certificated = true;
			}

			signField.Signature = signature;

			float ration = 0f;
			// Takes the larger image-to-field ratio so that both sides fit inside the field and
			// the aspect ratio is kept. Example: a 600x200 image in a 150x100 field gives ratios 2
			// and 4; 4 is chosen, so the image is drawn 150x50.
			if (SignatureImage.Height / signField.Signature.Bounds.Height > SignatureImage.Width / signField.Signature.Bounds.Width)
			{
				ration = SignatureImage.Height / signField.Signature.Bounds.Height;
			}
			else
			{
				ration = SignatureImage.Width / signField.Signature.Bounds.Width;
			}

			// Drawn from the top-left corner of the field's normal appearance.
			signField.Signature.Appearance.Normal.Graphics.DrawImage(SignatureImage, 0, 0,
				(int)(SignatureImage.Width / ration), (int)(SignatureImage.Height / ration));


			Stream finalStream = new MemoryStream();
			// The document is closed here; the caller receives the stream with the signed output.
			loadedDocument.Save(finalStream);
			loadedDocument.Close(true);

			return finalStream;

		}

		private void SetSignatureInfo(PdfSignature signature)
		{
			signature.ContactInfo = SignatureContactInfo;
			signature.LocationInfo = SignatureLocationInfo;
			signature.Reason = SignatureReasonInfo;
		}

		/// <summary>
		/// Decodes the stream into a bitmap, then writes the same stream to DefaultSignature.jpg,
		/// replacing any earlier file, and disposes it. The local SignatureImage hides the field of
		/// the same name, so the field changes only when the caller assigns the returned bitmap.
		/// </summary>
		public async Task<PdfBitmap> SetBitMapSignature(Stream jpgStream)
        {
			PdfBitmap SignatureImage = new PdfBitmap(jpgStream);
			if (SignatureImage == null)
			{
				throw new Exception(GetResourceString("signatureManager_CantConvertToSignatureImage"));
			}

			// ensure Signature folder exists
			FileStore.EnsureFolderExists(SignatureFolder);
			//stre DefaultSignatureImage file exist, we need to deleted it
			string	pathSignatureCertificate = FileStore.PathCombine(FileStore.NativePath(SignatureFolder), DefaultSignatureImage);
			if (FileStore.Exists(pathSignatureCertificate))
			{
				FileStore.DeleteFile (pathSignatureCertificate);
				await Task.Delay(500);
			}
			// save signature inside app folder
			await DocumentViewer.SaveFileStreamAsync (jpgStream, pathSignatureCertificate);
			jpgStream.Dispose ();

			RaisePropertyChanged(() => SignatureImagePath);
			await Task.Delay(500);
			RaisePropertyChanged(() => SignatureImage);

			return SignatureImage;
		}
		// --- Public Methods Methods

		// Private Methods
		private async Task<Stream> PickSignatureFile()
		{
			//we need to check for Manage storage prmission
			PermissionStatus statusStorage = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
			// Checks storage permission, requests it if it is not granted, then asks the platform
			// again. A still-denied permission throws MediaPermissionException, which the calling
			// command shows as a toast.
			await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage);
			if (statusStorage != PermissionStatus.Granted)
			{
				var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
				//Best practice to always check that the key exists

				if (results.ContainsKey(Permission.Storage))
					statusStorage = results[Permission.Storage];
			}


			statusStorage = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
			if (statusStorage != PermissionStatus.Granted)
			{
				throw new MediaPermissionException();
			}

			// let the user pick a signature file
			FileResult pickedFile = await DeltaFilePicker.PickFile ();
			// A null result, such as a cancelled pick, is turned into an exception with a resource
			// message for the caller's toast.
			if (pickedFile == null)
			{
				throw new Exception(GetResourceString("signatureManager_SignatureIsntSelect"));
			}

			return await pickedFile.OpenReadAsync();
		}

		public async Task<PdfCertificate> SelectPfxCertificate(Stream pfxStream)
		{
			// first ask for certificate password
			await Task.Delay(1000);
			// The prompt's text is used directly as the certificate password.
			PromptResult pass = await DeltaUserDialogs.PromptAsync(
					GetResourceString("common_Password"),
					inputType: InputType.Password);

			// now try to parse certificate
			pfxStream.Position = 0;
			// The stream is rewound before parsing. Parsing and the Version check run before the
			// old file is deleted, so a bad file or wrong password leaves the stored certificate
			// in place.
			PdfCertificate certificate = new PdfCertificate(pfxStream, pass.Text);
			if (certificate == null || certificate.Version == 0)
			{
				throw new Exception(GetResourceString("signatureManager_FileDONotContainCertificateOrInvalidPassword"));
			}

			// ensure Signature folder exists
			FileStore.EnsureFolderExists(SignatureFolder);
			//stre DefaultCertificateFile file exist, we need to deleted it
			string	pathSignatureCertificate = FileStore.PathCombine(FileStore.NativePath(SignatureFolder), DefaultCertificateFile);
			if (FileStore.Exists(pathSignatureCertificate))
			{
				FileStore.DeleteFile (pathSignatureCertificate);
			}
			// save certificate inside app folder
			await DocumentViewer.SaveFileStreamAsync (pfxStream, pathSignatureCertificate);
			pfxStream.Dispose ();

			// The new password goes to secure storage, and any plain settings copy is removed, the
			// same layout ReadCertificatePassword expects.
			_CertificatePassword = pass.Text;
			await SecureStorage.SetAsync("signature_Certpwd", _CertificatePassword ?? "");
			AppSettings.Remove("signature_Certpwd");

			return certificate;
		}

		private async Task<Stream> PickCertificateFile()
		{
			// let the user pick a certificate file
			FileResult pickedFile = await DeltaFilePicker.PickFile ();
			if (pickedFile == null)
			{
				throw new Exception(GetResourceString("signatureManager_CertificateIsntSelect"));
			}

			string extension = Path.GetExtension(pickedFile.FileName);
			// The comparison is exact, so only a lowercase ".pfx" extension is accepted; ".PFX" is
			// rejected.
			if (extension != ".pfx")
			{
				throw new Exception(GetResourceString("signatureManager_FileDONotContainCertificate"));
			}

			return await pickedFile.OpenReadAsync();
		}


		public IMvxAsyncCommand ButtonOKClick
		{
			get
			{
				// Each get builds a new command. OK and Cancel both close this view model the same
				// way.
				return new MvxAsyncCommand(async() =>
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

		public async Task<bool> DoButtonOKClick()
		{
			return await NavigationService.Close(this);
		}
		public async Task<bool> DoButtonCancelClick()
		{
			return await NavigationService.Close(this);
		}


		// permission
		public async Task<bool> CheckStoragePermition()
		{
			// Same check, request and recheck as PickSignatureFile. It returns true or throws, and
			// never returns false.
			PermissionStatus statusStorage = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
			if (statusStorage != PermissionStatus.Granted)
			{
				await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
			}
			statusStorage = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
			if (statusStorage != PermissionStatus.Granted)
			{
				throw new MediaPermissionException();
			}
			return true;
		}

		// private members
		public PdfCertificate Certificate;
		public PdfBitmap SignatureImage;

		private const string SignatureFolder = "Signatures";
		private const string CacheFolder = "cache";
		/// <summary>
		/// File names inside the Signatures folder. The image keeps the .jpg name whether it was
		/// picked or drawn.
		/// </summary>
		private const string DefaultCertificateFile = "DefaultSignature.pfx";
		private const string DefaultSignatureImage = "DefaultSignature.jpg";

		private IMvxFileStore FileStore;
		private IDocumentViewer DocumentViewer;
		private IAuthCredential AuthCredential;
		private ISettings AppSettings;
		// --- private members
	}
}
