// Stand-in for MvvmCross.Plugin.ResxLocalization 7 (not served): the app imports the namespace only, so it holds one
// type and nothing more.
namespace MvvmCross.Plugin.ResxLocalization
{
    public class MvxResxTextProvider
    {
    }
}
