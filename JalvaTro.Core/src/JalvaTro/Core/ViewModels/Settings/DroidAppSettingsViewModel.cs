/*
 * An MvvmCross view model with no state or commands of its own; its constructor is empty.
 */
using GalroVan.Core.Classes;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Plugin.Settings.Abstractions;

namespace JalvaTro.Core.ViewModels.Settings
{
    public class DroidAppSettingsViewModel : MvxViewModel
    {
	    public DroidAppSettingsViewModel()
		{
		}
	}
}
