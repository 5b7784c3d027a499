/*
 * Turns lists of editable sync models into observable collections of daily-entry view items.
 * FillMappedEntryList filters and orders the source entries, then passes each one through Map,
 * which copies the fields common to all entry types. Derived lists can override Map to copy fields
 * specific to their own type. Those lists can also pull localized text through GetResourceString.
 */
using System.Collections.Generic;
using System.Linq;
using GalroVan.Data.Classes;
using JalvaTro.Core.Properties;
using JalvaTro.Data;
using MvvmCross.ViewModels;

namespace JalvaTro.Core.ViewModels
{
    public abstract class MappedEntryList<Target> : MvxObservableCollection<Target> where Target : DailyEntryViewItem, new()
    {
        public MappedEntryList() : base(){
           
        }

        public MappedEntryList(IEnumerable<Target> collection) : base(collection)
        {
        }

        /// <summary>
        /// Looks the key up in the project's resource table; it is virtual so that lists can supply
        /// text another way.
        /// </summary>
        public virtual string GetResourceString(string index)
        {
            return Resources.ResourceManager.GetString(index);
        }
    }

    public abstract class MappedEntryList<Target, Source> : MappedEntryList<Target> where Target : DailyEntryViewItem, new()
        where Source: GalroVan.Data.BaseEditableSyncModel, System.ComponentModel.INotifyPropertyChanged
    {

        public MappedEntryList(): base()
        {
        }

        public MappedEntryList(IEnumerable<Target> collection): base(collection)
        {
        }

        /// <summary>
        /// Entries with a positive Id come first in ascending order, then entries with a negative
        /// Id in descending order, and Deleted entries are skipped. For example, Ids 3, -1, 0, 1,
        /// -2 give 1, 3, -1, -2, and Id 0 is dropped because it matches neither filter. A null list
        /// adds nothing. The method returns the same instance, so calls can be chained.
        /// </summary>
        public virtual MappedEntryList<Target, Source> FillMappedEntryList(System.Collections.ObjectModel.ObservableCollection<Source> entryList, Section section, DailyLogBaseViewModel mainViewModel){
            if(entryList != null)
            {
                foreach(Source entry in entryList.Where(p => p.Id > 0).OrderBy(o => o.Id))
                {
                    if(entry.EditState != EditState.Deleted)
                    {
                        Add(Map(new Target(), entry, section, mainViewModel));
                    }
                }

                foreach(Source entry in entryList.Where(p => p.Id < 0).OrderByDescending(o => o.Id))
                {
                    if(entry.EditState != EditState.Deleted)
                    {
                        Add(Map(new Target(), entry, section, mainViewModel));
                    }
                }
            }
            return this;
        }

        /// <summary>
        /// Copies only the deadline hours, edit state and timestamps, and links the parent view
        /// model, which stays null when none is passed.
        /// </summary>
        public virtual Target Map(Target targetEntry, Source sourceEntry, Section section, DailyLogBaseViewModel mainViewModel = null){
            targetEntry.HoursAfterLegalDeadline = sourceEntry.HoursAfterLegalDeadline;
            targetEntry.EditState = sourceEntry.EditState;
            targetEntry.MainViewModel = mainViewModel;
            targetEntry.UpdatedAt = sourceEntry.UpdatedAt;
            targetEntry.CreatedAt = sourceEntry.CreatedAt;
          
            return targetEntry;
        }
    }

    /// <summary>
    /// Adds no members beyond its constructors; it only gives lists whose items have attachments a
    /// distinct base type.
    /// </summary>
    public abstract class AttachmentsMappedEntryList<Target, Source> : MappedEntryList<Target, Source> where Target : DailyEntryViewItem, new()
        where Source: GalroVan.Data.BaseEditableSyncModel, System.ComponentModel.INotifyPropertyChanged
    {
        public AttachmentsMappedEntryList() : base()
        {
        }

        public AttachmentsMappedEntryList(IEnumerable<Target> collection) : base(collection)
        {
        }
    }
}
