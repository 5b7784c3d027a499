using GalroVan.Data;
using JalvaTro.Data;
using Acr.UserDialogs;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ViewModels;
using MvvmCross.Commands;

namespace JalvaTro.Core.ViewModels
{
    /// <summary>
    /// R_Others entry in R_DailyLog view
    /// </summary>
    public class OtherEntryViewItem : EntryViewItemWithAttachments<OtherEntryViewItem, OtherEntry>
    {
        /// <summary>
        /// True if main DailyLog's viewmodel is OtherListViewModel
        /// </summary>
        public bool IsThreadView { get; set; }

        /// <summary>
        /// Sets visibility for CreateTickets button
        /// </summary>
        public bool CanCreateTickets { get; set; }


        /// <summary>
        /// Referenced entry category
        /// </summary>
        public string TextTitleField { get; set; }

        /// <summary>
        /// Value of sectionField 1 
        /// </summary>
        public string TextField1 { get; set; }

        /// <summary>
        /// Value of sectionField 2
        /// </summary>
        public string TextField2 { get; set; }

        /// <summary>
        /// Value of sectionField 3
        /// </summary>
        public string TextField3 { get; set; }

        /// <summary>
        /// Value of sectionField 4
        /// </summary>
        public string TextField4 { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Author name
        /// </summary>
        public string AuthorName { get; set; }
        /// <summary>
        /// Author id
        /// </summary>
        public int AuthorId { get; set; }

        /// <summary>
        /// Author picture
        /// </summary>
        public byte[] AuthorPicture { get; set; }

        /// <summary>
        /// Author label
        /// </summary>
        public string AuthorNameLabel
        {
            get
            {
                // The label is looked up on every read and is never cached, so it follows the
                // current resource strings.
                return GetResourceString("other_Author");
            }
        }



        /// <summary>
        /// Is entry locked
        /// </summary>
        private bool _Locked;

        /// <summary>
        /// Is entry locked
        /// </summary>
        public Lock Lock { get; set; }

        /// <summary>
        /// To string
        /// </summary>
        public override string ToString()
        {
            // Fields are joined with ";" and no escaping, so a value that itself contains ";"
            // cannot be told apart from the separator; a null field becomes an empty string.
            return TextField1 + ";" + TextField2 + ";" + Description;
        }

        /// <summary>
        /// ItemEntry click
        /// </summary>
        public void ItemEntryClick()
        {
            // MainViewModel is cast to OtherDailyLogViewModel without a type check; an item mapped
            // with any other DailyLogBaseViewModel throws InvalidCastException here instead of
            // being skipped.
            if (MainViewModel != null && ((OtherDailyLogViewModel)MainViewModel).ItemClickedCommand != null)
            {
                ((OtherDailyLogViewModel)MainViewModel).ItemClickedCommand.Execute(this);
            }
        }

        /// <summary>
        /// ItemEntry long click
        /// </summary>
        public void ItemEntryLongClick()
        {
            // Same cast as the click handler: the long click only works when MainViewModel is an
            // OtherDailyLogViewModel, and it is silently ignored when MainViewModel or the command
            // is null.
            if (MainViewModel != null && ((OtherDailyLogViewModel)MainViewModel).ItemLongClickedCommand != null)
            {
                ((OtherDailyLogViewModel)MainViewModel).ItemLongClickedCommand.Execute(this);
            }
        }

        /// <summary>
        /// Is entry locked
        /// </summary>
        public bool Locked
        {
            // Locked only stores a flag and is not tied to Lock; the mapper sets both, so code
            // that changes Lock must update Locked as well.
            get { return _Locked; ; }
            set { _Locked = value; }
        }

        /// <summary>
        /// Base view model
        /// </summary>
        public OtherDailyLogViewModel OwnerViewModel { get; internal set; }


        /// <summary>
        /// "Last entry update" visibility
        /// </summary>
        public bool UpdatedAtVisible { get; internal set; }

    }
}
