/*
 * Wraps diary entries for display. The base item tracks selection, takes its read-only state from
 * the parent DailyLogBaseViewModel and offers an alert for entries updated after the legal
 * deadline. The generic subclass adds multiselect, deletion through the parent and a local-change
 * flag, and the abstract attachment subclass keeps an attachment collection and loads previews on
 * demand. MainViewModel must be set before Selected, ReadOnly or DeleteCommand are used.
 */
using Acr.UserDialogs;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data;
using GalroVan.Data.Classes;
using GalroVan.Data.Models;
using JalvaTro.Core.Utils;
using MvvmCross.Navigation;
using JalvaTro.Data;
using JalvaTro.Data.Classes;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace JalvaTro.Core.ViewModels
{
    public class DailyEntryViewItem : BaseModel, IHaveSelected
    {
        bool _Selected;
        public DailyLogBaseViewModel MainViewModel { get; set; }
        public EditState EditState { get; set; }

        /// <summary>
        /// True only when the parent's section has a read-only UpdatedAt field and
        /// HoursAfterLegalDeadline is above zero; for example 3 shows the alert, while null or 0
        /// hides it. Any exception during the check, such as a missing Section, yields false.
        /// </summary>
        public bool AlertTimeVisibility
        {
            get
            {
                try
                {
                    return MainViewModel != null
                        && MainViewModel.Section.Fields.Exists(f => f.Name == "UpdatedAt" && f.Mode == SectionFieldMode.ReadOnly)
                        && HoursAfterLegalDeadline != null
                        && HoursAfterLegalDeadline.Value > 0;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public int? HoursAfterLegalDeadline { get; set; }

        public bool Selected
        {
            get { return _Selected; }
            // Also raises SelectedCount on the parent so its selection summary refreshes; throws
            // if MainViewModel is null.
            set { _Selected = value; RaisePropertyChanged("Selected"); MainViewModel.RaisePropertyChanged("SelectedCount"); }
        }

        public virtual bool ReadOnly
        {
            get { return this.MainViewModel.ReadOnly; }
        }

        #region ShowAlertTimeCommand

        private IMvxAsyncCommand alertTimeCommand;

        public virtual string GetResourceString(string index)
        {
            return JalvaTro.Core.Properties.Resources.ResourceManager.GetString(index);
        }

        public IMvxAsyncCommand ShowAlertTimeCommand
        {
            get
            {
                // Built once and cached; the action checks AlertTimeVisibility again when run, so
                // it does nothing while the alert would be hidden.
                return alertTimeCommand = alertTimeCommand ?? new MvxAsyncCommand(async () =>
                {
                    if (this.AlertTimeVisibility)
                    {
                        // The short time and short date of UpdatedAt, joined by two spaces, fill
                        // the first placeholder of the alert text, and the hour count fills the
                        // second.
                        string strAlertDate = string.Format("{0}  {1}", this.UpdatedAt.ToShortTimeString(), this.UpdatedAt.ToShortDateString());

                        await MainViewModel.DeltaUserDialogService.AlertAsync(string.Format(GetResourceString("dailyLog_HoursAfterLegalDeadlineAlertText"), strAlertDate, this.HoursAfterLegalDeadline),
                            GetResourceString("dailyLog_HoursAfterLegalDeadlineAlert"));
                    }
                });
            }
        }
        #endregion ShowAlertTimeCommand
    }

    /// <summary>
    /// Target is the concrete subclass itself, so the list and the delete command are typed to it;
    /// Source is the sync model the entry maps to.
    /// </summary>
    public class DailyEntryViewItem<Target, Source> : DailyEntryViewItem, IHaveSelected where Target : DailyEntryViewItem<Target, Source>, new() where Source : BaseEditableSyncModel
    {
        bool _MultiselectMode;
        IMvxAsyncCommand<DailyEntryViewItem<Target, Source>> _DeleteCommand;

        /// <summary>
        /// The list this item belongs to; SelectedCount scans it, so it must be assigned before
        /// that is read.
        /// </summary>
        public MappedEntryList<Target, Source> ViewItemList;


        // Newly entered and modified entries are considered to be local changes
        public bool LocalChanges
        {
            get { return EditState == EditState.Changed || EditState == EditState.New; }
        }

        //  Multiselect

        public bool MultiselectMode
        {
            get { return _MultiselectMode; }
            set { _MultiselectMode = value; RaisePropertyChanged("MultiselectMode"); }
        }

        // Delete


        public IMvxAsyncCommand<DailyEntryViewItem<Target, Source>> DeleteCommand
        {
            get
            {
                // Cached after first creation; deletes by this item's own Id through the parent
                // view model.
                return _DeleteCommand = _DeleteCommand ?? new MvxAsyncCommand<DailyEntryViewItem<Target, Source>>(async (x) =>
                {
                    await this.MainViewModel.DeleteEntry(Id);
                });
            }
        }

        public bool SelectedCount
        {
            get
            {
                // True when at least one item in ViewItemList is selected.
                return ViewItemList.Where(x => x.Selected == true).Count() > 0;
            }
        }
    }

    // This is a DailyEntry with an Attachments collection and associated visibility toggle
    // Must be specialized with a primary entry target and source
    public abstract class EntryViewItemWithAttachments<Target, Source> : DailyEntryViewItem<Target, Source> where Target : EntryViewItemWithAttachments<Target, Source>, new() where Source : BaseEditableSyncModel
    {
        bool _AttachmentsListVisibity;

        public IEntryAttachmentService EntryAttachmentService;

        /// <summary>
        /// A null Attachments collection counts as zero, which keeps HasAttachments false until a
        /// collection is assigned.
        /// </summary>
        public int AttachmentsCount
        {
            get
            {
                if (Attachments != null)
                    return Attachments.Count();

                return 0;
            }
        }

        public bool HasAttachments
        {
            get { return AttachmentsCount > 0; }
        }

        public ObservableCollection<EntryAttachment> Attachments { get; set; }

        public bool AttachmentsListVisibity
        {
            get { return _AttachmentsListVisibity; }
            set { _AttachmentsListVisibity = value; RaisePropertyChanged("AttachmentsListVisibity"); }
        }

        /// <summary>
        /// Creates a preview linked back to the attachment if none exists, then fills its data from
        /// the local store only; EntryAttachmentService must be assigned first. An existing preview
        /// keeps its object and only receives new data.
        /// </summary>
        public async Task LoadPreview(EntryAttachment item)
        {
            if (item.Preview == null)
                item.Preview = new EntryAttachmentPreview() { Attachment = item };

            item.Preview.Data = await EntryAttachmentService.GetAttachmentPrewiewAsync(item, RequiredDataSource.Local);
        }
    }
}
