/*
 * Backs a signature-capture screen: the view writes the captured signature into SignatureStream,
 * and OK closes the screen with that stream as the navigation result for the caller awaiting it.
 * Cancel closes the screen without supplying a result, so the caller gets no signature.
 */
using System.IO;

using MvvmCross.Logging;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using MvvmCross.Commands;
using System.Threading.Tasks;

using Microsoft.AppCenter.Crashes;

using Plugin.Settings.Abstractions;

using JalvaTro.Core.Classes;
using JalvaTro.Data;
using JalvaTro.Core.ApiService.Auth;
using System;
using JalvaTro.Core.Services;

namespace JalvaTro.Core.ViewModels
{
    public class PadSignatureViewModel : BaseViewModel<JalvaTroState, Stream>
    {
        private readonly IDocumentViewer DocumentViewer;
        private readonly IAuthCredential AuthCredential;
        private readonly ISettings AppSettings;

        /// <summary>
        /// A plain public field, not a property, so setting it raises no change notification; if
        /// the view never sets it, OK closes with a null result.
        /// </summary>
        public Stream SignatureStream;

        public PadSignatureViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider, IDocumentViewer documentViewer, IAuthCredential authCredential, ISettings appSettings)
            : base(navigationService, logProvider)
        {
            DocumentViewer = documentViewer;
            AuthCredential = authCredential;
            AppSettings = appSettings;
        }

        /// <summary>
        /// Each read of this property builds a new command instance rather than reusing one.
        /// </summary>
        public IMvxAsyncCommand ButtonOKClick
        {
            get
            {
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
            // The stream object itself is handed back, so the caller that awaited this screen
            // receives it.
            await NavigationService.Close(this, SignatureStream);
		}


		/// <summary>
		/// Closes without a result value; the bool from Close is passed straight back to the
		/// caller.
		/// </summary>
		public  Task<bool> DoButtonCancelClick()
		{
            return NavigationService.Close(this);
        }

	}
}
