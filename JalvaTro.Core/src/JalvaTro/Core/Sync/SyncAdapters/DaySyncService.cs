/*
 * Keeps the local copies of recently changed diary days in step with the server, in the
 * background. A "SelectedDiary" message queues the selected diary and, if the queue was idle,
 * starts Synchronize, which drains the queue one diary at a time. For each diary, ChangedDays
 * compares server and offline days over a date window. Each changed day that is not open in the
 * app and has no local edits is then fetched from the server, stored, and refreshed section by
 * section through the per-type Refresh methods. A section that has no data for that day on the
 * server has its local data for that date deleted instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Utils;
using JalvaTro.Data;
using JalvaTro.Data.DbModels;
using MvvmCross.Plugin.Messenger;
using Xamarin.Essentials;

namespace JalvaTro.Core.Sync.SyncAdapters
{
    public class DaySyncService
    {
        private IDiaryService diaryService;
        private IDiaryOfflineService diaryOfflineService;
		private ConnectivityService Connectivity;
        private ILog Log;
        private JalvaTroState JalvaTroState;
		/// <summary>
		/// Holds the messenger subscription. MvvmCross subscriptions are weakly held by default and
		/// end when their token is collected, so this field keeps OnSelectedDiary registered.
		/// </summary>
		MvxSubscriptionToken _token;
		IMvxMessenger MvxMessenger;
		/// <summary>
		/// Holds the diaries waiting to be synchronized. The head stays in the queue while it is
		/// being processed and is dequeued only afterwards, so the duplicate check in
		/// OnSelectedDiary also covers the diary currently syncing.
		/// </summary>
		Queue<Diary> RefreshQueue;
        /// <summary>
        /// Online section services, used for server fetches and for the local-change checks in
        /// DayHasLocalChanges.
        /// </summary>
        private IWeatherService weatherService;
        private ILabourService labourService;
        private IPlantService plantService;
        private IMaterialService materialService;
        private IWorkService workService;
        private IOtherService otherService;


        /// <summary>
        /// Offline section services, used here only to delete a day's local data for one section.
        /// </summary>
        private IWeatherOfflineService weatherOfflineService;
        private ILabourOfflineService labourOfflineService;
        private IPlantOfflineService plantOfflineService;
        private IMaterialOfflineService materialOfflineService;
        private IWorkOfflineService workOfflineService;
        private IOtherOfflineService otherOfflineService;
        private IAuthCredential authCredential;



		public DaySyncService(ConnectivityService connectivity, ILog log, JalvaTroState jalvaTroState,
                              IAuthCredential authCredential,
                              IDiaryService diaryService, IDiaryOfflineService diaryOfflineService, IMvxMessenger mvxMessenger,
                              IWeatherService weatherService, ILabourService labourService, IPlantService plantService, IMaterialService materialService, IWorkService workService, IOtherService otherService,
                              IWeatherOfflineService weatherOfflineService, ILabourOfflineService labourOfflineService, IPlantOfflineService plantOfflineService, IMaterialOfflineService materialOfflineService, IWorkOfflineService workOfflineService, IOtherOfflineService otherOfflineService)
		{
			this.diaryService = diaryService;
            this.Connectivity = connectivity;
            this.Log = log;
            this.JalvaTroState = jalvaTroState;
			this.diaryOfflineService = diaryOfflineService;
			this.MvxMessenger = mvxMessenger;
			this.RefreshQueue = new Queue<Diary>();
            this.authCredential = authCredential;

            // sections services
            this.weatherService = weatherService;
            this.labourService = labourService;
            this.plantService = plantService;
            this.materialService = materialService;
            this.workService = workService;
            this.otherService = otherService;

            // sections offline services
            this.weatherOfflineService = weatherOfflineService;
            this.labourOfflineService = labourOfflineService;
            this.plantOfflineService = plantOfflineService;
            this.materialOfflineService = materialOfflineService;
            this.workOfflineService = workOfflineService;
            this.otherOfflineService = otherOfflineService;

			this._token = this.MvxMessenger.Subscribe<DeltaDataUpdatedMessage>(OnSelectedDiary);
		}



        /// <summary>
        /// Returns the days in the window that differ between the server and the offline store,
        /// newest first, or an empty list when the user is not authenticated. Both dates are cut to
        /// midnight, so the loop visits each calendar day once with both ends included; for
        /// example, the 1st to the 3rd gives three iterations.
        /// </summary>
        private async Task<List<Day>> ChangedDays(Diary diary, DateTime startDate, DateTime endDate)
		{
			startDate = startDate.Date;
			endDate = endDate.Date;
            this.Log.AddLog("DaySyncService ChangedDays diaryId =" + diary.Id.ToString());

			// Get Days from diary
			var changedDays = new List<Day>();
            if(await authCredential.IsAuthenticated())
            {
                var serverDiaryDays = await diaryService.GetDiaryDaysAsync(diary, startDate, endDate, RequiredDataSource.Server);
                var offlineDiaryDays = await diaryOfflineService.GetOfflineDiaryDaysAsync(diary.Id, startDate, endDate);

                while (startDate.Date <= endDate.Date)
                {
                    var dayFromServer = serverDiaryDays.Find(p => p.Date == startDate.Date);
                    var dayFromLocalDb = offlineDiaryDays.Find(p => p.Date == startDate.Date);

                    if (dayFromServer != null || dayFromLocalDb != null)
                    {
                        if (dayFromServer == null && dayFromLocalDb != null)
                        {
                            // When a day exists only locally, it is reported as a new Day created
                            // with DataState Deleted, with the local day mapped onto it by
                            // DayMapper.
                            changedDays.Add(DayMapper.Map(new Day() { DataState = DataState.Deleted }, dayFromLocalDb));
                        }
                        else if (dayFromServer != null && dayFromLocalDb == null)
                        {
                            // When a day exists only on the server, it is always reported.
                            changedDays.Add(dayFromServer);
                        }
                        else if (dayFromServer.UpdatedAt > dayFromLocalDb.LastFullRefresh)
                        {
                            // When a day exists in both places, it is reported only if the server
                            // UpdatedAt is later than the local LastFullRefresh; an equal
                            // timestamp counts as unchanged.
                            changedDays.Add(dayFromServer);
                        }
                    }

                    startDate = startDate.AddDays(1);
                }
                Log.AddLog("DaySyncService ChangedDays end count =" + changedDays.Count().ToString());
                // Orders days newest first, so recent days are synchronized before older ones.
                changedDays = changedDays.OrderByDescending(s => s.Date).ToList();
            }
			return changedDays;
		}

		/// <summary>
		/// Loops until RefreshQueue is empty, so the caller resumes only after every diary queued
		/// in the meantime has also been processed. The days argument sets the window: with 15, the
		/// start is 14 days before now, which covers 15 calendar days including today.
		/// </summary>
		public async Task Synchronize(int days = 14)
		{
            while (RefreshQueue.Count > 0)
			{
                this.Log.AddLog("DaySyncService Synchronize");
				try
				{
                    // Waits 20 seconds before checking each diary. Diaries queued by
                    // OnSelectedDiary during this wait are picked up by this same loop.
                    await Task.Delay(20000);
					var stopWatch = Stopwatch.StartNew();

                    // get diary
                    var diary = RefreshQueue.First();
                    var diaryDays = await ChangedDays(diary, DateTime.Now.AddDays(-(days - 1)), DateTime.Now);
					this.Log.AddLog($"DaySyncService check ChangedDays({days.ToString()}) duration ={stopWatch.Elapsed.ToString()}");

					foreach (var day in diaryDays)
					{
                        // Authentication is rechecked for every day, so if the session ends
                        // mid-run the remaining days are passed over without an error.
                        if(await authCredential.IsAuthenticated()){
						try
						{
                            this.Log.AddLog($"DaySyncService Synchronize day = {day.Date.ToString()}, diary = {day.DiaryId.ToString()}");

                            // Skips the day currently open in the app (same diary and same date in
                            // JalvaTroState) and any day with local section entries that have
                            // changed. The server copy is therefore not stored over them here.
                            if ((this.JalvaTroState.Diary.Id != diary.Id || this.JalvaTroState.Date != day.Date) && !await this.DayHasLocalChanges(diary, day))
							{
								var actualSyncedDay = await this.diaryService.GetDiaryDayAsync(diary, day.Date, RequiredDataSource.Server, false, false);
                                // The day is stored with state Refreshing before its sections are
                                // fetched. Its state is set to Done only after every section has
                                // finished, just before UpdateLastDayRefreshAsync receives it.
                                actualSyncedDay.DataState = Data.DataState.Refreshing;
                                await this.diaryOfflineService.StoreDiaryDayAsync(actualSyncedDay);

                                // sections
                                await RefreshDay(diary, actualSyncedDay);

								actualSyncedDay.DataState = Data.DataState.Done;
								// Passes the server UpdatedAt; on the next run, ChangedDays
								// compares the server timestamp against the local LastFullRefresh.
								await this.diaryOfflineService.UpdateLastDayRefreshAsync(actualSyncedDay, actualSyncedDay.UpdatedAt);
							}
							else
							{
								this.Log.AddLog($"DaySyncService Synchronize skip day = {day.Date.ToString()}, diary = {day.DiaryId.ToString()}");
							}
						}
						catch (ServerException exc)
						{
                            // A ServerException affects only this day; the loop continues with the
                            // next day.
                            this.Log.AddLog(exc.Message);
						}
                        }

                    }
     				this.Log.AddLog("DaySyncService Synchronize end duration =" + stopWatch.Elapsed.ToString());
                    stopWatch.Stop();
                }
				catch (Exception ex)
				{
                    // Any other exception abandons the remaining days of this diary. The finally
                    // block still dequeues it, so the loop moves on to the next diary.
                    this.Log.AddLog("DaySyncService Synchronize exception");
                    this.Log.AddLog(ex.Message);

                }
				finally
				{
					RefreshQueue.Dequeue();
				}
			}
		}

		/// <summary>
		/// Returns true as soon as a Labour, Plant, Material, Work or Other section reports changed
		/// local entry ids for the day's date, and stops at that section. Weather and other types
		/// have no case and leave the flag false, because the loop exits as soon as it becomes
		/// true.
		/// </summary>
		private async Task<bool> DayHasLocalChanges(Diary diary, Day day)
		{
			var changed = false;
			foreach (var section in diary.Sections)
			{
                switch (section.Type)
				{
					case SectionType.Labour:
                        changed = (await labourService.GetLocalChangedEntriesId(section, day.Date)).Count() > 0;
						break;
					case SectionType.Plant:
                        changed = (await plantService.GetLocalChangedEntriesId(section, day.Date)).Count() > 0;
						break;
					case SectionType.Material:
                        changed = (await materialService.GetLocalChangedEntriesId(section, day.Date)).Count() > 0;
						break;
					case SectionType.Work:
                        changed = (await workService.GetLocalChangedEntriesId(section, day.Date)).Count() > 0;
						break;
					case SectionType.Other:
                        changed = (await otherService.GetLocalChangedEntriesId(section, day.Date)).Count() > 0;
						break;
				}

				if (changed)
				{
					break;
				}
			}

			return changed;
		}

        /// <summary>
        /// Refreshes the diary's sections in order, dispatching by section type; sections of any
        /// other type are only logged. Any exception other than NotFoundException stops the
        /// remaining sections and propagates to Synchronize.
        /// </summary>
        private async Task RefreshDay(Diary diary, Day day)
        {
            foreach (var section in diary.Sections)
            {
                await Log.AddLogAsync(string.Format("SyncService start {0} {1}",
                                                    section.Type.ToString(), day.Date.ToString()));
                if (section.Type == SectionType.Weather)
                {
                    await RefreshWeatherData(section, day, weatherService);
                }
                else if (section.Type == SectionType.Labour)
                {
                    await RefreshLabourData(section, day, labourService);
                }
                else if (section.Type == SectionType.Plant)
                {
                    await RefreshPlantData(section, day, plantService);
                }
                else if (section.Type == SectionType.Material)
                {
                    await RefreshMaterialData(section, day, materialService);
                }
                else if (section.Type == SectionType.Work)
                {
                    await RefreshWorkData(section, day, workService);
                }
                else if (section.Type == SectionType.Other)
                {
                    await RefreshOtherData(section, day, otherService);
                }

                await Log.AddLogAsync(string.Format("SyncService finish {0} {1}",
                                                  section.Type.ToString(), day.Date.ToString()));
            }
        }

        private async Task RefreshWeatherData(Section section, Day day, IWeatherService weatherService)
        {
            // NotFoundException is swallowed, so a section missing on the server does not stop the
            // other sections of the day.
            try
            {
                await Log.AddLogAsync(string.Format("SyncService RefreshWeatherData {0} {1}",
                                                    section.Id.ToString(), day.Date.ToString()));
                // Queries the server only when the day has data and SectionsHasAnyData holds an
                // entry for this section with HasAnyData set; otherwise the section's local data
                // for that date is deleted. For example, if a day has data only in Labour, its
                // local Weather data is removed. The value returned by the fetch is discarded.
                if (day.HasAnyData &&
                    day.SectionsHasAnyData.FirstOrDefault(s => s.SectionId == section.Id && s.HasAnyData) != null)
                {
                    await weatherService.GetWeatherAsync(section, day.Date, RequiredDataSource.Server);
                }
                else
                {
                    await weatherOfflineService.DeleteDayDataAsync(day.Date, section);
                }
            }
            catch (NotFoundException)
            {
            }
        }

        private async Task RefreshLabourData(Section section, Day day, ILabourService labourService)
        {
            try
            {
                await Log.AddLogAsync(string.Format("SyncService RefreshLabourData {0} {1}",
                                                    section.ToString(), day.Date.ToString()));
                // Uses the same server-or-delete rule as the weather refresh, with the labour
                // header as the server call.
                if (day.HasAnyData &&
                    day.SectionsHasAnyData.FirstOrDefault(s => s.SectionId == section.Id && s.HasAnyData) != null)
                {
                    await labourService.GetHeaderAsync(section, day.Date, RequiredDataSource.Server);
                }
                else
                {
                    await labourOfflineService.DeleteDayDataAsync(day.Date, section);
                }
            }
            catch (NotFoundException)
            {
            }
        }

        private async Task RefreshPlantData(Section section, Day day, IPlantService plantService)
        {
            try
            {
                await Log.AddLogAsync(string.Format("SyncService RefreshPlantData {0} {1}",
                                                    section.ToString(), day.Date.ToString()));
                // Uses the same rule, with the plant header fetched from the server.
                if (day.HasAnyData &&
                    day.SectionsHasAnyData.FirstOrDefault(s => s.SectionId == section.Id && s.HasAnyData) != null)
                {
                    await plantService.GetHeaderAsync(section, day.Date, RequiredDataSource.Server);
                }
                else
                {
                    await plantOfflineService.DeleteDayDataAsync(day.Date, section);
                }
            }
            catch (NotFoundException)
            {
            }
        }

        private async Task RefreshMaterialData(Section section, Day day, IMaterialService materialService)
        {
            try
            {
                await Log.AddLogAsync(string.Format("SyncService RefreshMaterialData {0} {1}",
                                                    section.ToString(), day.Date.ToString()));
                // Uses the same rule, with the material header fetched from the server.
                if (day.HasAnyData &&
                    day.SectionsHasAnyData.FirstOrDefault(s => s.SectionId == section.Id && s.HasAnyData) != null)
                {
                    await materialService.GetHeaderAsync(section, day.Date, RequiredDataSource.Server);
                }
                else
                {
                    await materialOfflineService.DeleteDayDataAsync(day.Date, section);
                }
            }
            catch (NotFoundException)
            {
            }
        }

        private async Task RefreshOtherData(Section section, Day day, IOtherService otherService)
        {
            try
            {
                await Log.AddLogAsync(string.Format("SyncService RefreshOtherData {0} {1}",
                                                    section.ToString(), day.Date.ToString()));
                // Uses the same rule. The local delete for this section type also passes true and
                // null as its extra arguments.
                if (day.HasAnyData &&
                    day.SectionsHasAnyData.FirstOrDefault(s => s.SectionId == section.Id && s.HasAnyData) != null)
                {
                    await otherService.GetOtherHeaderAsync(section, day.Date, RequiredDataSource.Server);
                }
                else
                {
                    await otherOfflineService.DeleteDayDataAsync(day.Date, section, true, null);
                }
            }
            catch (NotFoundException)
            {
            }
        }

        private async Task RefreshWorkData(Section section, Day day, IWorkService workService)
        {
            try
            {
                await Log.AddLogAsync(string.Format("SyncService RefreshWeatherData {0} {1}",
                                                    section.ToString(), day.Date.ToString()));
                // Uses the same rule, with the work header as the server call and the same extra
                // delete arguments as the Other section.
                if (day.HasAnyData &&
                    day.SectionsHasAnyData.FirstOrDefault(s => s.SectionId == section.Id && s.HasAnyData) != null)
                {
                    await workService.GetWorkHeaderAsync(section, day.Date, RequiredDataSource.Server);
                }
                else
                {
                    await workOfflineService.DeleteDayDataAsync(day.Date, section, true, null);
                }
            }
            catch (NotFoundException)
            {
            }
        }

		/// <summary>
		/// Exceptions are caught inside this async void handler because an async void method cannot
		/// pass them back to the messenger. It acts only on "SelectedDiary" messages that arrive
		/// while a diary is selected and the device is connected.
		/// </summary>
		public async void OnSelectedDiary(DeltaDataUpdatedMessage obj)
		{
			try
			{
                if (obj.WhichData == "SelectedDiary" && this.JalvaTroState.Diary != null && this.Connectivity.IsConnected())
				{
					// An empty queue means no run started from this handler is active, so this
					// call enqueues the diary and runs Synchronize itself over today and the 14
					// days before. Otherwise, the diary is added only when no queued diary,
					// including the one in progress, has the same Id, and the active run's loop
					// picks it up.
					if (RefreshQueue.Count == 0)
					{
						this.Log.AddLog($"DaySyncService Add {this.JalvaTroState.Diary.Id } to queue and synchronize");
                        this.Log.AddLog($"DaySyncService RefreshQueue = {RefreshQueue.ToString()}");
						RefreshQueue.Enqueue(this.JalvaTroState.Diary);
						await this.Synchronize(15);
					}
					else
					{
						if (!RefreshQueue.Any(o => o.Id == this.JalvaTroState.Diary.Id))
						{
							this.Log.AddLog($"DaySyncService Add {this.JalvaTroState.Diary.Id} to queue");
							RefreshQueue.Enqueue(this.JalvaTroState.Diary);
						}
					}
				}
			}
			catch (Exception exc)
			{
                await this.Log.AddLogAsync(string.Format("SyncService OnSelectedDiary error : {0}", exc.Message));
			}
		}
    }
}
