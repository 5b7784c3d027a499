/*
 * Edits a day's private and public notes in a dialog. Prepare copies the incoming notes into a new
 * DayNoteData, so edits do not touch the caller's object until OK returns that copy through
 * navigation. OK is blocked with an alert when offline editing is disabled and there is no
 * connection. Cancel closes with a null result.
 */
using GalroVan.Core.Classes;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.Properties;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Plugin.Settings.Abstractions;

namespace JalvaTro.Core.ViewModels
{
    public class DailyLogDayNoteViewModel : BaseViewModel<DayNoteData, DayNoteData>
    {
        DayNoteData dayData;

        protected ISettings settings;

        private ConnectivityService connectivityService { get; set; }

        public bool CanCreatePublicNote { get; set; }

        public bool CanEditNotes { get; set; }

        public DailyLogDayNoteViewModel(IMvxNavigationService navigationService, ConnectivityService connectivityService, JalvaTroState jalvaTroState, IMvxLogProvider logProvider, ISettings settings) : base(navigationService, logProvider)
        {
            _log.Warn("DescriptionDailyLogViewModel.Constructor");

            this.settings = settings;
            this.connectivityService = connectivityService;
        }

        public override void Prepare(DayNoteData parameter)
        {
            // Only the two notes are copied, so the object returned on OK carries false for
            // CanCreatePublicNote and CanEditNotes. Those flags are kept on the view model
            // instead.
            dayData = new DayNoteData { PrivateNote = parameter.PrivateNote, PublicNote = parameter.PublicNote };
            CanCreatePublicNote = parameter.CanCreatePublicNote;
            CanEditNotes = parameter.CanEditNotes;
        }

        public string PublicNote
        {
            get { return dayData.PublicNote; }
            set
            {
                dayData.PublicNote = value;
                RaisePropertyChanged(nameof(PublicNote));
            }
        }

        public string PrivateNote
        {
            get { return dayData.PrivateNote; }
            set
            {
                dayData.PrivateNote = value;
                RaisePropertyChanged(nameof(PrivateNote));
            }
        }

        /// <summary>
        /// This expression-bodied property creates a new command each time it is read.
        /// </summary>
        public IMvxAsyncCommand ButtonOKClick => new MvxAsyncCommand(async () =>
        {
            // The setting defaults to false, so closing offline is allowed unless
            // NoOfflineEditingModeGlobal is explicitly true.
            if (settings.GetValueOrDefault(GlobalSettings.NoOfflineEditingModeGlobal, false) && !connectivityService.IsConnected(false))
            {
                await DeltaUserDialogs.AlertAsync(Resources.ResourceManager.GetString("sync_CanNotSendDataInOffline"));
            }
            else
            {
                // Returns the edited copy, which the caller receives as the navigation result.
                await _navigationService.Close(this, dayData);
            }
        });

        public IMvxCommand ButtonCancelClick => new MvxCommand(() =>
        {
            // A null result lets the caller tell a cancel apart from a saved edit.
            _navigationService.Close(this, null);
        });
    }

    public class DayNoteData
    {
        public DayNoteData()
        {

        }

        public string PrivateNote { get; set; }

        public string PublicNote { get; set; }

        public bool CanCreatePublicNote { get; set; }

        public bool CanEditNotes { get; set; }
    }
}
