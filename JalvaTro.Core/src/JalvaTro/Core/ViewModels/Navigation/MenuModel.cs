/*
 * Plain data for one menu entry: a title, an image given as a name or as raw bytes, and a command.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Plugin.Settings.Abstractions;

namespace JalvaTro.Core.ViewModels.Navigation
{
    public class MenuModel
    {
        public string Title { get; set; }
        public string ImageName { get; set; }
        public byte[] ImageData { get; set; }
        public IMvxCommand Navigate { get; set; }
    }
}
