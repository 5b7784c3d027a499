/*
 * Backs the daily-log screen of a diary. It holds the selected date and day, exposes flags that
 * show or hide toolbar actions, and runs commands that change the day on the server or move
 * between dates. Prepare receives the section list and derives the entry rights. ViewAppearing
 * refreshes the shared JalvaTroState and connectivity, and ViewAppeared subscribes once to
 * DeltaDataUpdatedMessage so OnDataUpdated can react to messages from the date picker, editors and
 * sync. Commands that change the day on the server reload it, assign Day so bindings update, and
 * publish messages so other subscribers redraw.
 */
using Acr.UserDialogs;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data;
using JalvaTro.Core.Services;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Data;
using JalvaTro.Core.Helpers;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Commands;
using JalvaTro.Core.Utils;
using MvvmCross.Plugin.File;
using MvvmCross.Navigation;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using GalroVan.Core.Helpers;
using Xamarin.Essentials;
using Plugin.Settings.Abstractions;

namespace JalvaTro.Core.ViewModels
{
	/// <summary>
	/// Takes the diary's section list as its navigation parameter. The copy and calendar actions
	/// act on whichever section is in ActiveViewModel, so that property must be set before those
	/// commands run.
	/// </summary>
	public class DailyLogFragmentViewModel : BaseViewModel<List<Section>>
	{
		MvvmCross.Plugin.File.IMvxFileStore MvxFileStore;
		ISettings AppSettings;
		StartAppState StartAppState;
		IDeltaUserDialogService deltaUserDialogService;
		/// <summary>
		/// Set from ConnectivityService at construction and on each appearance, and switched by
		/// connectivity messages. Assign it through Connected so that ConnectionChange fires.
		/// </summary>
		bool _Connected;
		private IDocumentViewer DocumentViewer;
		private List<DailyLogSection<BaseModel>> _dailyLogSections;
		private bool _FabVisibility;
		private bool _DescriptionFabVisibility;
		private bool _DescriptionFabEmpty;
		private bool _CopyVisibility;
		private Day _Day;
		private bool _dateStripEnabled;
		private bool _dayPlusEnabled;
		private bool _dayMinusEnabled;
		private bool _fabEnabled;
		/// <summary>
		/// Lazily created commands, so each getter hands out the same instance. The sign command
		/// field is the exception: it is replaced on every get.
		/// </summary>
		private IMvxAsyncCommand _CalendarSelectCommand;
		private IMvxAsyncCommand _CalendarSelectCopyCommand;
		private IMvxAsyncCommand _CalendarSelectCopyAllCommand;
		private IMvxAsyncCommand _DownloadDayCommand;
		private IMvxAsyncCommand _DownloadForDigitalSignatureCommand;
		private IMvxAsyncCommand _UploadSignedDiaryDayCommand;
		private IMvxAsyncCommand _SignDiaryDayCommand;
		/// <summary>
		/// Kept so that ViewAppeared subscribes only once. The MvvmCross messenger holds
		/// subscriptions weakly by default, so the subscription lasts only while this token is
		/// referenced.
		/// </summary>
		private MvxSubscriptionToken _token;
		ToolBarMenuItem _ToolBarMenuItem1;
		ToolBarMenuItem _ToolBarMenuItem2;
		ConnectivityService ConnectivityService;

		public IDiaryService DiaryService { get; set; }
		/// <summary>
		/// Read straight from ConnectivityService, with no backing field. OnDataUpdated raises its
		/// change on the ConnectivityChanged message.
		/// </summary>
		public bool ForceOffline
		{
			get
			{
				return ConnectivityService.ForceOffline;
			}
		}
		/// <summary>
		/// Set in Prepare from the section list and never raised as changed, so bindings see the
		/// values as they stand after Prepare.
		/// </summary>
		public bool CanMakeData { get; set; }
		public bool CanUserLock { get; set; }
		/// <summary>
		/// These rights come from JalvaTroState.Diary.Sections, not from the list passed to
		/// Prepare.
		/// </summary>
		public bool CanMakeRegularEntry
		{
			get
			{
				return JalvaTroState.Diary.Sections.CanMakeRegularEntry;
			}
		}
		public bool CanMakeOtherEntry
		{
			get
			{
				return JalvaTroState.Diary.Sections.CanMakeOtherEntry;
			}
		}
		public bool CanAdministrate
		{
			get
			{
				return JalvaTroState.Diary.Sections.CanAdministrate;
			}
		}
		public bool Connected
		{
			get
			{
				return _Connected;
			}
			set
			{
				// The setter raises the change and then ConnectionChange on every assignment, even
				// when the value is the same.
				_Connected = value;
				RaisePropertyChanged(() => Connected);
				this.OnConnectionChange();
			}
		}

		public event EventConnectionChange ConnectionChange;
		public delegate void EventConnectionChange(object sender, EventArgs args);
		/// <summary>
		/// Copies the handler before the null check so the delegate cannot become null between the
		/// check and the call. Exceptions from handlers are logged and swallowed, so a failing
		/// subscriber does not break the Connected setter.
		/// </summary>
		protected virtual void OnConnectionChange()
		{
			try
			{
				var handler = ConnectionChange;
				if (handler != null)
					handler(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				_log.Error(ex, ex.Message);
			}
		}

		public DailyLogBaseViewModel ActiveViewModel { get; set; }
		/// <summary>
		/// Raised by name when every menu item must be shown or hidden again; the items follow the
		/// active section, so none is shown without one.
		/// </summary>
		public bool MenuItemsVisibility => ActiveViewModel != null;
		public JalvaTroState JalvaTroState { get; private set; }
		/// <summary>
		/// Showing the FAB also enables it, while hiding it leaves FABEnabled as it was. FABEnabled
		/// is raised even when it did not change.
		/// </summary>
		public bool FabVisibility
		{
			get
			{
				return _FabVisibility;
			}
			set
			{
				_FabVisibility = value;
				if (value == true)
					FABEnabled = true;
				RaisePropertyChanged(() => FabVisibility);
				RaisePropertyChanged(() => FABEnabled);
			}
		}
		public bool DescriptionFabVisibility
		{
			get
			{
				return _DescriptionFabVisibility;
			}
			set
			{
				_DescriptionFabVisibility = value;
				RaisePropertyChanged(() => DescriptionFabVisibility);
			}
		}
		public bool DescriptionFabEmpty
		{
			get
			{
				return _DescriptionFabEmpty;
			}
			set
			{
				_DescriptionFabEmpty = value;
				RaisePropertyChanged(() => DescriptionFabEmpty);
			}
		}
		public bool CopyVisibility
		{
			get
			{
				return false;
			}
			set
			{
				_CopyVisibility = value;
				RaisePropertyChanged(() => CopyVisibility);
			}
		}
		/// <summary>
		/// Offered only for a loaded day with no lock, where a null LockInfo counts as no lock. The
		/// user also needs regular or other entry rights.
		/// </summary>
		public bool CopyAllVisibility
		{
			get
			{
				if (_Day != null)
				{
					if (_Day.LockInfo == null || _Day.LockInfo.Lock == Lock.None)
						return CanMakeRegularEntry || CanMakeOtherEntry;
				}
				return false;
			}
		}
		/// <summary>
		/// Shown for an unlocked day, or for a locked day that is already non-working. In both
		/// cases the user needs regular entry rights.
		/// </summary>
		public bool NonWorkingDayVisibility
		{
			get
			{
				if (Day != null)
				{
					if(!Day.IsLocked || Day.NonWorkingDay)
					return CanMakeRegularEntry;
				}
				return false;
			}
		}
		/// <summary>
		/// Lock is a flag set, and only the user-lock bit is tested. For example, Lock =
		/// UserLock|Changing still reads as user locked. A missing day counts as locked.
		/// </summary>
		public bool UserLock
		{
			get
			{
				return Day == null || (Day.LockInfo.Lock & Lock.UserLock) != Lock.None;
			}
		}
		/// <summary>
		/// Visible only when the lock is exactly None or exactly UserLock, and CanUserLock holds.
		/// For example, Lock = UserLock makes it visible, but Lock = UserLock|Changing hides it.
		/// </summary>
		public bool UserLockVisibility
		{
			get
			{
				return CanUserLock && (Day.LockInfo.Lock == Lock.None || Day.LockInfo.Lock == Lock.UserLock);
			}
		}
		public bool DownloadDayVisibility
		{
			get
			{
				return Day != null && Day.NonWorkingDay == false && Day.HasAnyData;
			}
		}
		/// <summary>
		/// The two signing paths exclude each other. With SigningViaExternalApp set, the user
		/// downloads the PDF for signing and uploads it back. Otherwise SignDayVisibility offers
		/// in-app signing.
		/// </summary>
		public bool DownloadForDigitalSignatureVisibility
		{
            get { return CanSignDay && SigningViaExternalApp; }
		}
		public bool SignDayVisibility
		{
            get { return CanSignDay && !SigningViaExternalApp; }
		}

        /// <summary>
        /// Stored in app settings under a fixed key and defaulting to false, so the choice persists
        /// across instances and restarts.
        /// </summary>
        public bool SigningViaExternalApp { get { return AppSettings.GetValueOrDefault("signature_SigningViaExternalApp", false); } 
            set { AppSettings.AddOrUpdateValue("signature_SigningViaExternalApp", value); RaisePropertyChanged(()=>SigningViaExternalApp); } }

		/// <summary>
		/// Same condition as DownloadForDigitalSignatureVisibility, since download and upload are
		/// the two halves of the external signing path.
		/// </summary>
		public bool UploadSignedDiaryDaVisibility
		{
			get
			{
				return CanSignDay && SigningViaExternalApp;
			}
		}
		/// <summary>
		/// Requires a loaded working day that has data, and a project with no activity finish mode.
		/// Regular entry rights are then enough; without them the Changing bit must be set. For
		/// example, with no regular rights, Lock = UserLock gives false and Lock =
		/// UserLock|Changing gives true.
		/// </summary>
		public bool CanSignDay
		{
			get
			{
				if (Day != null)
				{
					//hide button if diary activity is finished
                    if (JalvaTroState.Project.BuildaryActivityFinishMode == null)
					{
						//check also not-working day and has any day
						if (Day.NonWorkingDay == false && Day.HasAnyData)
						{
							if (CanMakeRegularEntry)
							{
								return true;
							}
							else
							{
								if (Day.LockInfo != null)
								{
									if ((Day.LockInfo.Lock & Lock.Changing) != Lock.None)
									{
										return true;
									}
								}
							}
						}
					}
				}
				return false;
			}
		}

		public Day Day
		{
			get
			{
				return _Day;
			}
			set
			{
				// Writes the shared state first so that EmptyNote, which reads JalvaTroState.Day,
				// sees the new day when its change is raised. Derived flags such as
				// CopyAllVisibility or CanSignDay are not raised here.
				JalvaTroState.Day = value;
                SetProperty(ref _Day, value);
				RaisePropertyChanged(() => EmptyNote);
			}
		}

		/// <summary>
		/// Cleared while a date change or the date picker is in progress. It is set again by the
		/// arrow handlers or by the picker's closing messages in OnDataUpdated, so a second tap
		/// meanwhile does nothing.
		/// </summary>
		public bool DateStripEnabled
		{
			get { return _dateStripEnabled; }
			set { SetProperty(ref _dateStripEnabled, value); }
		}

		/// <summary>
		/// Derived from the selected date by SetDateStripControlsState. The arrow handlers turn
		/// both arrows off until that method runs again.
		/// </summary>
		public bool DayPlusEnabled
		{
			get { return _dayPlusEnabled; }
			set { SetProperty(ref _dayPlusEnabled, value); }
		}

		public bool DayMinusEnabled
		{
			get { return _dayMinusEnabled; }
			set { SetProperty(ref _dayMinusEnabled, value); }
		}
		public bool FABEnabled
		{
			get { return _fabEnabled; }
			set { SetProperty(ref _fabEnabled, value); }
		}
		/// <summary>
		/// Each command opens the editor view model for one section type and passes it the Section.
		/// </summary>
		public IMvxAsyncCommand<Section> ShowWeatherDailyLogViewModelCommand { get; private set; }
		public IMvxAsyncCommand<Section> ShowLabourDailyLogViewModelCommand { get; private set; }
		public IMvxAsyncCommand<Section> ShowPlantDailyLogViewModelCommand { get; private set; }
		public IMvxAsyncCommand<Section> ShowMaterialDailyLogViewModelCommand { get; private set; }
		public IMvxAsyncCommand<Section> ShowWorkDailyLogViewModelCommand { get; private set; }
		public IMvxAsyncCommand<Section> ShowOtherDailyLogViewModelCommand { get; private set; }
		public List<Section> Sections
		{
			get { return _Sections; }
			set { SetProperty(ref _Sections, value); }
		}

		private List<Section> _Sections;

		public DailyLogFragmentViewModel(JalvaTroState jalvaTroState, IDiaryService diaryService,
			IDocumentViewer documentViewer, IMvxFileStore mvxFileStore,
			IMvxNavigationService navigationService, IMvxLogProvider logProvider, ConnectivityService connectivityService, ISettings appSettings, StartAppState startAppState, IDeltaUserDialogService deltaUserDialogService)
			: base(navigationService, logProvider)
		{
			JalvaTroState = jalvaTroState;
			DiaryService = diaryService;
			DocumentViewer = documentViewer;
			MvxFileStore = mvxFileStore;
			ConnectivityService = connectivityService;
			Connected = ConnectivityService.IsConnected();
			AppSettings = appSettings;
			StartAppState = startAppState;
            this.deltaUserDialogService = deltaUserDialogService;
			ShowWeatherDailyLogViewModelCommand = new MvxAsyncCommand<Section>(async (section) =>
			{
				await this.NavigationService.Navigate<WeatherDailyLogViewModel, Section>(section);
			});
			ShowLabourDailyLogViewModelCommand = new MvxAsyncCommand<Section>(async (section) =>
			{
				await this.NavigationService.Navigate<LabourDailyLogViewModel, Section>(section);
			});
			ShowPlantDailyLogViewModelCommand = new MvxAsyncCommand<Section>(async (section) =>
			{
				await this.NavigationService.Navigate<PlantDailyLogViewModel, Section>(section);
			});
			ShowMaterialDailyLogViewModelCommand = new MvxAsyncCommand<Section>(async (section) =>
			{
				await this.NavigationService.Navigate<MaterialDailyLogViewModel, Section>(section);
			});
			ShowWorkDailyLogViewModelCommand = new MvxAsyncCommand<Section>(async (section) =>
			{
				await this.NavigationService.Navigate<WorkDailyLogViewModel, Section>(section);
			});
			ShowOtherDailyLogViewModelCommand = new MvxAsyncCommand<Section>(async (section) =>
			{
				await this.NavigationService.Navigate<OtherDailyLogViewModel, Section>(section);
			});
		}

		/// <summary>
		/// Turns on the strip and both arrows. SetDateStripControlsState later narrows the arrows
		/// to the diary's date range.
		/// </summary>
		public void Init(int id)
		{
			DateStripEnabled = true;
			DayMinusEnabled = true;
			DayPlusEnabled = true;
		}

		/// <summary>
		/// Derives two rights from the sections: CanMakeData if any section allows data, and
		/// CanUserLock if any non-Work section allows data. For example, a list holding only a Work
		/// section with CanMakeData gives true and false. An empty list leaves both false.
		/// </summary>
		public override void Prepare(List<Section> parameter)
		{
			Sections = parameter;
			CanMakeData = false;
			foreach (var section in Sections)
			{
				if (section.CanMakeData)
				{
					CanMakeData = true;
					break;
				}
			}

			CanUserLock = false;
			foreach (var section in Sections)
			{
				if (section.CanMakeData && section.Type != SectionType.Work)
				{
					CanUserLock = true;
					break;
				}
			}
		}

		public override async Task Initialize()
		{
			await base.Initialize();
		}

		/// <summary>
		/// Subscribes only on the first appearance, so repeat appearances add no extra handlers. It
		/// then sets the arrows from the current date.
		/// </summary>
		public override void ViewAppeared()
		{
			base.ViewAppeared();
			if (_token == null)
			{
				_token = MvxMessenger.Subscribe<DeltaDataUpdatedMessage>(OnDataUpdated);

			}
			SetDateStripControlsState();
		}

		public async override void ViewAppearing()
		{
			// When the app was started from an intent for a different project, it goes to
			// HomeViewModel and hides the loading dialog. A NotFoundException during that
			// navigation is shown as an alert.
			if (StartAppState.ResolveIntentRequest && StartAppState.ProjectId != 0 &&
				StartAppState.ProjectId != JalvaTroState.Project.Id)
            {
                try
                {
					await NavigationService.Navigate<HomeViewModel>();
                }
                catch (NotFoundException ex)
                {
					await new ExceptionAlertHelper(deltaUserDialogService).ShowAlertAsync(ex);
                }
				deltaUserDialogService.HideLoading();
            }

			// Re-resolves the shared state from the container, replacing the instance given to the
			// constructor.
			JalvaTroState = MvvmCross.Mvx.IoCProvider.Resolve<JalvaTroState>();

			// Re-reads connectivity on each appearance, which also fires ConnectionChange through
			// the setter.
			Connected = ConnectivityService.IsConnected();	
			base.ViewAppearing();
		}

		public List<DailyLogSection<BaseModel>> DailyLogData
		{
			get
			{
				return _dailyLogSections;
			}
			set
			{
				_ = SetProperty(ref _dailyLogSections, value);
			}
		}

		/// <summary>
		/// Stores only the date part and raises a change only when the day differs, so a new time
		/// on the same day does nothing. The arrows are not recomputed here; that happens on the
		/// SelectedDateChanged message.
		/// </summary>
		public DateTime SelectedDay
		{
			get { return JalvaTroState.Date; }
			set
			{
				if (JalvaTroState.Date != value.Date)
				{
					JalvaTroState.Date = value.Date;
					RaisePropertyChanged(() => SelectedDay);
				}
			}
		}

		/// <summary>
		/// Each get builds a new MvxCommand that wraps DoDayPlusClick.
		/// </summary>
		public ICommand DayPlusClick
		{
			get
			{
				return new MvxCommand(() => { DoDayPlusClick(); });
			}
		}

		/// <summary>
		/// Turns off the strip and both arrows, moves one day ahead, then turns only the strip back
		/// on. The arrows stay off until SetDateStripControlsState runs on SelectedDateChanged or
		/// the next ViewAppeared. The date range is not checked here.
		/// </summary>
		public void DoDayPlusClick()
		{
			DateStripEnabled = false;
			DayPlusEnabled = false;
			DayMinusEnabled = false;

			SelectedDay = SelectedDay.AddDays(1);

			DateStripEnabled = true;
		}

		public ICommand DayMinusClick
		{
			get
			{
				return new MvxCommand(() => { DoDayMinusClick(); });
			}
		}

		/// <summary>
		/// Mirrors DoDayPlusClick but moves one day back.
		/// </summary>
		public void DoDayMinusClick()
		{
			DateStripEnabled = false;

			DayPlusEnabled = false;
			DayMinusEnabled = false;

			SelectedDay = SelectedDay.AddDays(-1);

			DateStripEnabled = true;
		}

		public ICommand TodayClick
		{
			get
			{
				return new MvxCommand(() => { DoTodayClick(); });
			}
		}

		/// <summary>
		/// Jumps straight to today and leaves the strip and arrow flags unchanged.
		/// </summary>
		public void DoTodayClick()
		{
			SelectedDay = DateTime.Today;
		}

		public IMvxAsyncCommand CopyClick
		{
			get { return DoCopyClick(); }
		}

		/// <summary>
		/// Opens the date picker in Copy mode for the active section only, bounded by the diary
		/// start and end days. Building the id list reads ActiveViewModel.Section, so
		/// ActiveViewModel must be set. The picker answers with SelectedDateCopy, which turns the
		/// strip back on.
		/// </summary>
		public IMvxAsyncCommand DoCopyClick()
		{
			return _CalendarSelectCopyCommand ?? (_CalendarSelectCopyCommand = new
			MvxAsyncCommand(async () =>
			{
				var x = JalvaTroState.Diary.DiaryEndDay != null ? JalvaTroState.Diary.DiaryEndDay.Value : DateTime.Now;
				var datePickerParams = new DatePickerParams(DatePickerParamsMode.Copy, new List<int> { ActiveViewModel.Section.Id },
					JalvaTroState.Diary.DiaryStartDay, JalvaTroState.Diary.DiaryEndDay, Sections);

				await NavigationService.Navigate<DatePickerViewModel, DatePickerParams>(datePickerParams);
			}));
		}

		public IMvxAsyncCommand CopyAllClick
		{
			get { return DoCopyAllClick(); }
		}

		/// <summary>
		/// Same as the copy command but in CopyAll mode. The picker answers with
		/// SelectedDateCopyAll.
		/// </summary>
		public IMvxAsyncCommand DoCopyAllClick()
		{
			return _CalendarSelectCopyAllCommand ?? (_CalendarSelectCopyAllCommand = new
					MvxAsyncCommand(async () =>
			{
				var datePickerParams = new DatePickerParams(DatePickerParamsMode.CopyAll, new List<int> { ActiveViewModel.Section.Id },
					JalvaTroState.Diary.DiaryStartDay, JalvaTroState.Diary.DiaryEndDay, Sections);

				await NavigationService.Navigate<DatePickerViewModel, DatePickerParams>(datePickerParams);
			}));
		}

		IMvxAsyncCommand _NonWorkingDayCommand;
		public IMvxAsyncCommand NonWorkingDayCommand
		{
			get
			{
				// Toggles the non-working mark for the selected date on the server, then reloads
				// the day server-first and assigns it. It then publishes three messages in this
				// order: invalidate day data, delete local day data, and force a visible refresh.
				// Offline and no-response errors get fixed alerts, and any other failure is shown.
				// The loading dialog is hidden in every case.
				return _NonWorkingDayCommand ?? (_NonWorkingDayCommand = new
				MvxAsyncCommand(async () =>
				{
					try
					{
						deltaUserDialogService.ShowLoading(Properties.Resources.common_SendData, MaskType.Black);
						await DiaryService.SetDiaryNonWorkingDay(JalvaTroState.Diary, JalvaTroState.Date, !Day.NonWorkingDay);
						JalvaTroState.Day = await DiaryService.GetDiaryDayAsync(JalvaTroState.Diary,
							JalvaTroState.Date, RequiredDataSource.ServerFirst, true, false);
						Day = JalvaTroState.Day;
						var message = new DeltaDataUpdatedMessage(this, "InvalidateDayData");
						MvxMessenger.Publish(message);
						message = new DeltaDataUpdatedMessage(this, "DeleteLocalDayData");
						MvxMessenger.Publish(message);
						message = new DeltaDataUpdatedMessage(this, "RefreshVisibleDataForced");
						MvxMessenger.Publish(message);
					}
					catch (NotConnectedException ex)
					{
						await deltaUserDialogService.AlertAsync(Properties.Resources.sync_CanNotInOffline);
					}
					catch (NotResponseException ex)
					{
						await deltaUserDialogService.AlertAsync(Properties.Resources.sync_NotResponseExceptionTryLater);
					}
					catch (InvalidRequestException ex)
					{
						await new ExceptionAlertHelper(deltaUserDialogService).ShowAlertAsync(ex);
					}
					catch (Exception ex)
					{
						_log.Error(string.Format("NonWorkingDayCommand exception: {0}", ex.Message));
						await new ExceptionAlertHelper(deltaUserDialogService).ShowAlertAsync(ex);
					}
					finally
					{
						deltaUserDialogService.HideLoading();
					}
				}
			));
			}
		}

		IMvxAsyncCommand _UserLockCommand;
		public IMvxAsyncCommand UserLockCommand
		{
			get
			{
				// Flips the user-lock bit: it requests a lock when the bit is clear and an unlock
				// when it is set. For example, Lock = Changing requests a lock, and Lock =
				// UserLock|Changing requests an unlock. Unlike the non-working command, it does
				// not publish DeleteLocalDayData, and InvalidRequestException falls to the general
				// handler.
				return _UserLockCommand ?? (_UserLockCommand = new
				MvxAsyncCommand(async () =>
				{
					try
					{
						deltaUserDialogService.ShowLoading(Properties.Resources.common_SendData, MaskType.Black);
						await DiaryService.SetDiaryDayUserLock(JalvaTroState.Diary, JalvaTroState.Date, (Day.LockInfo.Lock & Lock.UserLock) == Lock.None);
						JalvaTroState.Day = await DiaryService.GetDiaryDayAsync(JalvaTroState.Diary,
							JalvaTroState.Date, RequiredDataSource.ServerFirst, true, false);
						Day = JalvaTroState.Day;
						var message = new DeltaDataUpdatedMessage(this, "InvalidateDayData");
						MvxMessenger.Publish(message);
						message = new DeltaDataUpdatedMessage(this, "RefreshVisibleDataForced");
						MvxMessenger.Publish(message);
					}
					catch (NotConnectedException ex)
					{
						await deltaUserDialogService.AlertAsync(Properties.Resources.sync_CanNotInOffline);
					}
					catch (NotResponseException ex)
					{
						await deltaUserDialogService.AlertAsync(Properties.Resources.sync_NotResponseExceptionTryLater);
					}
					catch (Exception ex)
					{
						_log.Error(string.Format("NonWorkingDayCommand exception: {0}", ex.Message));
						await new ExceptionAlertHelper(deltaUserDialogService).ShowAlertAsync(ex);
					}
					finally
					{
						deltaUserDialogService.HideLoading();
					}
				}
			));
			}
		}

		public bool EmptyNote
		{
			// Reads JalvaTroState.Day, which must be set before this is bound.
			get { return JalvaTroState.Day.PrivateNote == null && JalvaTroState.Day.PublicNote == null; }
		}

		IMvxAsyncCommand _DayNoteCommand;
		public IMvxAsyncCommand DayNoteCommand
		{
			get
			{
				// Opens the note editor with the current notes and waits for its result; null
				// means nothing was saved. Public notes can be created only with CanMakeData, and
				// notes can be edited only while the project has no activity finish mode. The
				// server is updated before the shared day, so a failed call leaves the local notes
				// untouched and the exception leaves the command.
				return _DayNoteCommand ?? (_DayNoteCommand = new
				MvxAsyncCommand(async () =>
				{
					var dayNote = await navigationService.Navigate<DailyLogDayNoteViewModel, DayNoteData, DayNoteData>(new DayNoteData
					{
						PublicNote = JalvaTroState.Day.PublicNote,
						PrivateNote = JalvaTroState.Day.PrivateNote,
						CanCreatePublicNote = this.CanMakeData,
                        CanEditNotes = JalvaTroState.Project.BuildaryActivityFinishMode == null
					});
					if (dayNote != null)
					{
						await DiaryService.SetDiaryDayNotes(JalvaTroState.Diary, JalvaTroState.Date, dayNote.PublicNote, dayNote.PrivateNote);
						JalvaTroState.Day.PublicNote = dayNote.PublicNote;
						JalvaTroState.Day.PrivateNote = dayNote.PrivateNote;
						await RaisePropertyChanged(() => this.Day);
						await RaisePropertyChanged(() => this.EmptyNote);
					}
				}
					));
			}
		}

		public ICommand RefreshData
		{
			get
			{
				// Only publishes RefreshDataForced; the reload itself is done by the subscribers
				// of that message.
				return new MvxCommand(() => { DoRefreshData(); });
			}
		}

		public void DoRefreshData()
		{
			var message = new DeltaDataUpdatedMessage(this, "RefreshDataForced");
			MvxMessenger.Publish(message);
		}

		public IMvxAsyncCommand CalendarSelectDay
		{
			get { return DoCalendarSelectDay(); }
		}

		public IMvxAsyncCommand DoCalendarSelectDay()
		{
			return _CalendarSelectCommand ?? (_CalendarSelectCommand = new
				MvxAsyncCommand(async () =>
				{
					// DateStripEnabled guards against opening the picker twice. It is cleared here
					// and set again when the picker sends SelectionDateClosing or a copy message.
					if (DateStripEnabled)
					{
						DateStripEnabled = false;
						var datePickerParams = new DatePickerParams(DatePickerParamsMode.Select, new List<int> { ActiveViewModel.Section.Id },
							JalvaTroState.Diary.DiaryStartDay, JalvaTroState.Diary.DiaryEndDay, Sections);
						await NavigationService.Navigate<DatePickerViewModel, DatePickerParams>(datePickerParams);
						_log.Warn("DoCalendarSelectDay.afterAwait");

					}
				}));
		}

		/// <summary>
		/// Turns off the next-day arrow on or after today, or on or after the diary end day when
		/// one is set. Turns off the previous-day arrow on or before the diary start day; a null
		/// start day compares as false and leaves that arrow on. Each check has its own catch, so a
		/// failure turns off only that arrow and shows the message as a toast.
		/// </summary>
		void SetDateStripControlsState()
		{
			try
			{
				if ((JalvaTroState.Date >= DateTime.Today) || (JalvaTroState.Diary.DiaryEndDay != null && JalvaTroState.Date >= JalvaTroState.Diary.DiaryEndDay))
				{
					DayPlusEnabled = false;
				}
				else
				{
					DayPlusEnabled = true;
				}
			}
			catch (Exception ex)
			{
				DayPlusEnabled = false;
				deltaUserDialogService.Toast(ex.Message);
			}

			try
			{
				if (JalvaTroState.Date <= JalvaTroState.Diary.DiaryStartDay)
				{
					DayMinusEnabled = false;
				}
				else
				{
					DayMinusEnabled = true;
				}
			}
			catch (Exception ex)
			{
				DayMinusEnabled = false;
				deltaUserDialogService.Toast(ex.Message);
			}
		}

		/// <summary>
		/// Dispatches on the WhichData text and ignores names it does not know. Because it is async
		/// void, its exceptions do not return to the publisher.
		/// </summary>
		public async void OnDataUpdated(DeltaDataUpdatedMessage obj)
		{
			switch (obj.WhichData)
			{
				case "msg_LogedUserChange":
					await deltaUserDialogService.AlertAsync(Properties.Resources.alert_LoggedUserChanged);
					await NavigationService.Navigate<HomeViewModel>();
					break;

				// The date is already in the shared state. This case only raises SelectedDay and
				// recomputes the arrows.
				case "SelectedDateChanged":
					_log.Warn("DailyLogFragmentViewModel.OnMessageReceived.SelectedDateChanged");
					await RaisePropertyChanged(()=>SelectedDay);
					SetDateStripControlsState();
					break;
				// These cases raise changes under the message names rather than under this class's
				// property names. SelectedDiary also marks the view as connected.
				case "ConnectivityConnected":
					Connected = true;
					await RaisePropertyChanged("ConnectivityConnected");
					break;
				case "SelectedDiary":
					Connected = true;
					await RaisePropertyChanged("SelectedDiary");
					break;
				case "ConnectivityDisconnected":
					Connected = false;
					await RaisePropertyChanged("ConnectivityDisconnected");
					break;
				// The picker has closed, so the strip that DoCalendarSelectDay or the arrow
				// handlers turned off is turned on again.
				case "SelectionDateClosing":
					DateStripEnabled = true;
					break;
				case "SelectedDateCopy":
					DateStripEnabled = true;
					break;
				case "SelectedDateCopyAll":
					DateStripEnabled = true;
					break;
				// A new entry means the day now has data, which affects the download and sign
				// flags. So Day and the menu items are raised by name.
				case "DataInserted":
					JalvaTroState.Day.HasAnyData = true;
					await RaisePropertyChanged("Day");
					await RaisePropertyChanged("MenuItemsVisibility");
					break;
				case "DataDeleted":
					// Reloads the day from local storage only. If no day comes back, or a
					// ServerException leaves it null, the screen returns to home.
					Day day = null;
					try
					{
						day = await DiaryService.GetDiaryDayAsync(JalvaTroState.Diary,
						JalvaTroState.Date, RequiredDataSource.Local, true, false);
					}
					catch (ServerException ex)
					{
						await new ExceptionAlertHelper(deltaUserDialogService).ShowAlertAsync(ex);
					}
					if (day != null)
					{
						JalvaTroState.Day = day;
						Day = JalvaTroState.Day;
					}
					else
					{
						await NavigationService.Navigate<HomeViewModel>();
					}
					break;
				case "DataChanged":
					// Same local reload as DataDeleted, but with a different fourth argument and
					// no ServerException handler.
					day = await DiaryService.GetDiaryDayAsync(JalvaTroState.Diary,
					JalvaTroState.Date, RequiredDataSource.Local, false, false);
					if (day != null)
					{
						JalvaTroState.Day = day;
						Day = JalvaTroState.Day;
					}
					else
					{
						await NavigationService.Navigate<HomeViewModel>();
					}
					break;
				case "ShowDocumentAndWaitFinished":
					{
						deltaUserDialogService.Toast(Properties.Resources.dailyLog_UploadingSigned);					    
						// MessageContent carries a file path. The file is opened from the file
						// store and uploaded together with its last write time converted to local
						// time. Upload failures are shown as an alert.
						var docStream = MvxFileStore.OpenRead(obj.MessageContent as string);
						try
						{
							await DiaryService.UploadDiaryDayAsync(JalvaTroState.Diary,
		                        JalvaTroState.Date, MvxFileStore.GetLastWriteTimeUtc(obj.MessageContent as string).ToLocalTime(),
		                        obj.MessageContent as string, docStream);
							deltaUserDialogService.Toast(Properties.Resources.dailyLog_UploadFinished);
						}
						catch (Exception ex)
						{
							await new ExceptionAlertHelper(deltaUserDialogService).ShowAlertAsync(ex);
						}
					}
					break;
				case "ConnectivityChanged":
					// Needs ActiveViewModel to be set; the ForceOffline change is forwarded to it
					// by name.
					await RaisePropertyChanged(() => ForceOffline);
					await ActiveViewModel.DailyLogBasePropertyChanged("ForceOffline");
					break;
                case "msg_UpdateEntryOnServer":
                    await ActiveViewModel.TestUpdateServerEntry();
                    break;
                case "msg_NonWorkingDay":
                    // These two write straight to the server, without reloading the day or showing
                    // progress.
                    await DiaryService.SetDiaryNonWorkingDay(JalvaTroState.Diary, JalvaTroState.Date, true);
                    break;
                case "msg_SetDiaryDayUserLock":
                    await DiaryService.SetDiaryDayUserLock(JalvaTroState.Diary, SelectedDay, true);
                    break;
            }
		}

		/// <summary>
		/// Each of these getters calls one of the factory methods below.
		/// </summary>
		public IMvxAsyncCommand DownloadDayClick
		{
			get { return DoDownloadDay(); }
		}

		public IMvxAsyncCommand SignDiaryDayCommand
		{
			get { return DoSignDiaryDayCommand(); }
		}

		public IMvxAsyncCommand DownloadForDigitalSignatureCommand
		{
			get { return DoDownloadForDigitalSignature(); }
		}

		public IMvxAsyncCommand UploadSignedDiaryDayCommand
		{
			get { return DoUploadSignedDiaryDay(); }
		}

        /// <summary>
        /// Both toolbar items log every get and set, together with the runtime type name.
        /// </summary>
        public ToolBarMenuItem ToolBarMenuItem1
        {
            get
            {
                _log.Info(string.Format("Get ToolBarMenuItem1, {0}", this.GetType().ToString()));
                return _ToolBarMenuItem1;
            }
            set
            {
                _log.Info(string.Format("Set ToolBarMenuItem1, {0}", this.GetType().ToString()));
                SetProperty(ref _ToolBarMenuItem1, value);
            }
        }
        public ToolBarMenuItem ToolBarMenuItem2
        {
            get
            {
                _log.Info(string.Format("Get ToolBarMenuItem2, {0}", this.GetType().ToString()));
                return _ToolBarMenuItem2;
            }
            set
            {
                _log.Info(string.Format("Set ToolBarMenuItem2, {0}", this.GetType().ToString()));
                SetProperty(ref _ToolBarMenuItem2, value);
            }
        }

		private IMvxAsyncCommand DoDownloadDay()
		{
			// Downloads the day as a PDF stream and hands it to the document viewer. The file name
			// is a resource prefix, the diary id and the date as yyyy-MM-dd; for example, diary 42
			// gives prefix + "42_" + date + ".pdf". HideLoading runs before the viewer opens and
			// again in finally, so the dialog closes on every path.
			return _DownloadDayCommand ?? (_DownloadDayCommand = new
				MvxAsyncCommand(async () =>
				{
					try
					{
						deltaUserDialogService.ShowLoading(null, MaskType.Black);
						var str = await DiaryService.DownloadDiaryDayAsync(JalvaTroState.Diary, JalvaTroState.Date);
						deltaUserDialogService.HideLoading();
						const string format = "yyyy-MM-dd";
                    	var dateString = JalvaTroState.Date.ToString(format);
						await DocumentViewer.ShowDocumentStreamAsync(str, GetResourceString("dailyLog_DownloadDiaryDayPrefix") + JalvaTroState.Diary.Id + "_" + dateString + ".pdf", "application/pdf");
					}
					catch (NotFoundException ex)
					{
						await deltaUserDialogService.AlertAsync(ex.Message);
					}
					catch (NotConnectedException)
					{
						await deltaUserDialogService.AlertAsync(Properties.Resources.sync_CanNotInOffline);
					}
					catch (NotResponseException)
					{
						await deltaUserDialogService.AlertAsync(GetResourceString("sync_NotResponseExceptionTryLater"));
					}
					catch (Exception ex)
					{
						_log.Warn(string.Format("DownloadDayCommand {0} : {1}", this.GetType().ToString(), ex.Message));
						await new ExceptionAlertHelper(deltaUserDialogService).ShowAlertAsync(ex);
					}
					finally
					{
						deltaUserDialogService.HideLoading();
					}
				}));
		}

		private IMvxAsyncCommand DoDownloadForDigitalSignature()
		{
			// Same download as DoDownloadDay, but passes true as the extra argument. Afterwards,
			// whether or not the download worked, the day is re-read from local storage and
			// assigned to Day.
			return _DownloadForDigitalSignatureCommand ?? (_DownloadForDigitalSignatureCommand = new
				MvxAsyncCommand(async () =>
				{
					try
					{
						deltaUserDialogService.ShowLoading(null, MaskType.Black);
						var str = await DiaryService.DownloadDiaryDayAsync(JalvaTroState.Diary, JalvaTroState.Date, true);
						deltaUserDialogService.HideLoading();
						const string format = "yyyy-MM-dd";
                    	var dateString = JalvaTroState.Date.ToString(format);
						await DocumentViewer.ShowDocumentStreamAsync(str, GetResourceString("dailyLog_DownloadDiaryDayPrefix") + JalvaTroState.Diary.Id + "_" + dateString + ".pdf", "application/pdf");
					}
					catch (NotFoundException ex)
					{
						await deltaUserDialogService.AlertAsync(ex.Message);
					}
					catch (NotConnectedException)
					{
						await deltaUserDialogService.AlertAsync(Properties.Resources.sync_CanNotInOffline);
					}
					catch (NotResponseException)
					{
						await deltaUserDialogService.AlertAsync(GetResourceString("sync_NotResponseExceptionTryLater"));
					}
					catch (Exception ex)
					{
						_log.Warn(string.Format("DownloadDayCommand {0} : {1}", this.GetType().ToString(), ex.Message));
						await new ExceptionAlertHelper(deltaUserDialogService).ShowAlertAsync(ex);
					}
					Day = await DiaryService.GetDiaryDayAsync(JalvaTroState.Diary,
						JalvaTroState.Date, RequiredDataSource.Local, true, false);
				}));
		}

		private IMvxAsyncCommand DoUploadSignedDiaryDay()
		{
			// Lets the user pick a file; a cancelled pick returns null and nothing happens. The
			// chosen file is uploaded under its own name with the current time, and then the
			// shared day is reloaded from local storage. Only JalvaTroState.Day is reassigned, so
			// bindings on Day are not raised.
			return _UploadSignedDiaryDayCommand ?? (_UploadSignedDiaryDayCommand = new
				MvxAsyncCommand(async () =>
				{
					try
					{
						var fileResult = await DeltaFilePicker.PickFile();

						if (fileResult != null)
						{
							deltaUserDialogService.ShowLoading(GetResourceString("dailyLog_UploadingSigned"), MaskType.Black);
						    const string format = "yyyy-MM-dd";
                            JalvaTroState.Date.ToString(format);

							var str = await fileResult.OpenReadAsync();
							await DiaryService.UploadDiaryDayAsync(JalvaTroState.Diary,
								JalvaTroState.Date, DateTime.Now, fileResult.FileName, str);
							JalvaTroState.Day = await DiaryService.GetDiaryDayAsync(JalvaTroState.Diary,
								JalvaTroState.Date, RequiredDataSource.Local, true, false);
							deltaUserDialogService.HideLoading();
						} 
					}
					catch (NotConnectedException)
					{
						await deltaUserDialogService.AlertAsync(Properties.Resources.sync_CanNotInOffline);
					}
					catch (Exception ex)
					{
						await new ExceptionAlertHelper(deltaUserDialogService).ShowAlertAsync(ex);
					}
				}));
		}

		private IMvxAsyncCommand DoSignDiaryDayCommand()
		{
			// Builds a new command on every get and stores it in the field. The command downloads
			// the day for signing, rejects an empty stream, and lets SignDayViewModel return a
			// signed stream or null when cancelled. It then uploads the signed stream under a
			// fixed prefix with the diary id and date, and publishes RefreshDataForced, which is
			// also published on the cancel path.
			_SignDiaryDayCommand = new MvxAsyncCommand(async () =>
			{
				try
				{
					deltaUserDialogService.Toast(GetResourceString("dailyLog_DonwloadingForSigning"));
					deltaUserDialogService.ShowLoading(GetResourceString("dailyLog_DonwloadingForSigning"), MaskType.Black);

					var downloadStream = await DiaryService.DownloadDiaryDayAsync(JalvaTroState.Diary, JalvaTroState.Date, true);

					deltaUserDialogService.HideLoading();

					// Rewinds before the length check, so the signing screen gets the stream from
					// its first byte.
					downloadStream.Position = 0;

					if (downloadStream.Length == 0)
					{
						throw new Exception("ItemOtherEntrySignCommand downloadStream.Length==0");
					}

					deltaUserDialogService.HideLoading();

					Stream signedStream = await NavigationService.Navigate<SignDayViewModel, Stream, Stream>(downloadStream);

					// Disposed as soon as the signing screen returns, so that screen cannot read
					// the stream afterwards.
					downloadStream.Dispose();

					if (signedStream != null)
					{
						signedStream.Position = 0;

						const string format = "yyyy-MM-dd";
                        var dateString = JalvaTroState.Date.ToString(format);
					    var fileName = "denni_zaznam_" + JalvaTroState.Diary.Id + "_" + dateString + ".pdf";

						deltaUserDialogService.Toast(GetResourceString("dailyLog_UploadingSigned"));
						deltaUserDialogService.ShowLoading(GetResourceString("dailyLog_UploadingSigned"), MaskType.Black);
						await DiaryService.UploadDiaryDayAsync(JalvaTroState.Diary, JalvaTroState.Date, DateTime.Now, fileName, signedStream);
						deltaUserDialogService.HideLoading();
						signedStream.Dispose();

						var message = new DeltaDataUpdatedMessage(this, "RefreshDataForced");
						MvxMessenger.Publish(message);
						return;
					}
					var message1 = new DeltaDataUpdatedMessage(this, "RefreshDataForced");
					MvxMessenger.Publish(message1);
				}
				catch (NotResponseException)
				{
					await deltaUserDialogService.AlertAsync(GetResourceString("sync_NotResponseExceptionTryLater"));
				}
				catch (NotConnectedException)
				{
					await deltaUserDialogService.AlertAsync(Properties.Resources.sync_CanNotInOffline);
				}
				catch (Exception ex)
				{
					await new ExceptionAlertHelper(deltaUserDialogService).ShowAlertAsync(ex);
				}
			});
			return _SignDiaryDayCommand;
		}

		/// <summary>
		/// Lazily yields the stream's bytes one by one until ReadByte returns -1. Because iterator
		/// bodies are deferred, the null check runs only when enumeration starts. Reading begins at
		/// the current position, and the stream is neither rewound nor disposed.
		/// </summary>
		public static IEnumerable<byte> streamAsIEnumerable(Stream stream)
			/* throws IOException */
		{
			if (stream == null) throw new ArgumentNullException("stream");
			while (true)
			{
				int value = stream.ReadByte(); // -1 means done
				if (value == -1) break;
				yield return (byte)value;
			}
		}
	}
}
