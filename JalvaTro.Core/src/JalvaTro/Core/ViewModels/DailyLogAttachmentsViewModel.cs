/*
 * Shows the attachments of a daily log on its own screen, taking an already built
 * AttachmentsViewModel as the navigation parameter and exposing it for binding. The close command
 * dismisses the screen through the navigation service without passing anything back.
 */
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Logging;
using MvvmCross.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace JalvaTro.Core.ViewModels
{
    public class DailyLogAttachmentsViewModel : BaseViewModel<AttachmentsViewModel>
    {
        AttachmentsViewModel _attachmentsViewModel;
        DateTime _date;
        DatePickerParams _datePickerParams;
        IUserDialogs UserDialogs;

        public AttachmentsViewModel AttachmentsViewModel
        {
            get { return _attachmentsViewModel; }
            set { SetProperty(ref _attachmentsViewModel, value); }
        }

        public DatePickerParams DatePickerParams
        {
            get { return _datePickerParams; }
            set { SetProperty(ref _datePickerParams, value); }
        }


        public DateTime Date
        {
            get { return _date; }
            set { SetProperty(ref _date, value); }
        }

        public DailyLogAttachmentsViewModel(IMvxNavigationService navigationService, IUserDialogs userDialogs, IMvxLogProvider logProvider)
    : base(navigationService, logProvider)
        {
            _log.Warn("DailyLogAttachmentsViewModel.Constructor");
            // Warn-level log entries trace the constructor, Prepare and ViewAppeared calls.
            UserDialogs = userDialogs;

        }

        /// <summary>
        /// Goes through SetProperty so a view already bound to AttachmentsViewModel is told about
        /// the new instance.
        /// </summary>
        public override void Prepare(AttachmentsViewModel parameter)
        {
            _log.Warn("DailyLogAttachmentsViewModel.Prepare");
            AttachmentsViewModel = parameter;
        }

        public override Task Initialize()
        {

            return base.Initialize();
        }

        public override void ViewAppeared()
        {
            _log.Warn("DailyLogAttachmentsViewModel.ViewAppeared");

            base.ViewAppeared();
        }
       

        /// <summary>
        /// Each read of this property or ButtonCloseClick builds a new command.
        /// </summary>
        public ICommand ButtonOKClick
        {
            get
            {
                return new MvvmCross.Commands.MvxCommand(() =>
                {
                    DoButtonOKClick();
                });
            }
        }

        public ICommand ButtonCloseClick
        {
            get
            {
                return new MvvmCross.Commands.MvxCommand(async () =>
                {
                    await DoButtonCloseClickAsync();
                });
            }
        }
        public void DoButtonOKClick()
        {
        }

        public async Task DoButtonCloseClickAsync()
        {
            // Closes this screen without passing any result back.
            await NavigationService.Close(this);
        }
    }
}
