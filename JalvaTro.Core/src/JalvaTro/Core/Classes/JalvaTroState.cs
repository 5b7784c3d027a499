/*
 * Holds the shared selection of project, diary, day and date. Setting Date publishes a
 * SelectedDateChanged message, and setting a non-null diary clamps the date into that diary's day
 * range.
 */
using JalvaTro.Core.Utils;
using JalvaTro.Data;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using System;

namespace JalvaTro.Core.Classes
{
    [MvvmCross.Preserve]
    public class JalvaTroState
    {
        public bool ProjectImageLoaded { get; set; }
        public bool UserImageLoaded { get; set; }


        private DateTime _Date;
        public DateTime Date
        {
            get { return _Date; }
            // The message is published on every set, even when the value is unchanged.
            set
            {
                _Date = value;
                var msg = new DeltaDataUpdatedMessage(this, "SelectedDateChanged");

                MvxMessenger.Publish<DeltaDataUpdatedMessage>(msg);
            }

        }

        public Project  Project { get; set; }

        private Diary _Diary;

        private IMvxMessenger MvxMessenger;

        public Diary Diary
        {
            get { return _Diary; }
            set
            {
                _Diary = value;
                if (_Diary != null)
                {
                    
                    // The end day is checked first: a later date becomes the end day. Otherwise a
                    // date before the start day becomes the start day. Either move goes through
                    // the Date setter, so it publishes the message.
                    if (_Diary.DiaryEndDay!= null && Date>(DateTime) _Diary.DiaryEndDay)
                    {
                        Date = (DateTime)_Diary.DiaryEndDay;
                    }
                    else
                    {
                        if (Date < _Diary.DiaryStartDay)
                        {
                            Date = _Diary.DiaryStartDay;
                        }
                    }
                }
            }
        }
        public Day Day { get; set; }

        public JalvaTroState(IMvxMessenger mvxMessenger)
        {
            MvxMessenger = mvxMessenger;
            // The backing field is set directly, so construction publishes no message.
            _Date = DateTime.Today;
        }
    }

}
