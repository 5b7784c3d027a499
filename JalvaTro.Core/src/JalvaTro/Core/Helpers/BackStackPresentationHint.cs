/*
 * Carries a command string to the MvvmCross presenter as a presentation hint with no bundle.
 */
using MvvmCross.ViewModels;

namespace JalvaTro.Core.Helpers
{
    public class BackStackPresentationHint : MvxPresentationHint
    {
        public string Command { get; set; }

        public BackStackPresentationHint(string command) : base((MvxBundle)null)
        {
            Command = command;
        }
    }
}
