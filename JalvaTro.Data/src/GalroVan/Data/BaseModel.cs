/*
 * Adds creation and update timestamps and a property-change event to the int-keyed Model base.
 * BaseSyncModel and BaseOfflineModel build on it.
 */
using System;
using System.ComponentModel;
using JalvaTro.Data;

namespace GalroVan.Data
{
    public class BaseModel : Model<int>, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Both timestamps hold DateTime.MinValue until something assigns them.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.MinValue;

        public DateTime UpdatedAt { get; set; } = DateTime.MinValue;
        
        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors

        public BaseModel()
        {

        }

        #endregion

        #region Methods

        /// <summary>
        /// None of the auto-properties here call this, so subclasses must invoke it from their own
        /// setters. With no subscribers, the null-conditional call does nothing.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

    }
}
