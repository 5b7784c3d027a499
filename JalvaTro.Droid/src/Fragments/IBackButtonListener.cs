/*
 * Lets the content fragment take over back presses from MainActivity.
 */
using System.Threading.Tasks;

namespace JalvaTro.Droid.Fragments
{
    public interface IBackButtonListener
    {
        Task OnBackPressed();
    }
}
