// Stand-in for Plugin.CurrentActivity (not served): plain stand-in. It holds the activity that the Android host stand-in
// sets; typed object so that this assembly needs no Android reference.
namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        object Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    public class CurrentActivityImplementation : ICurrentActivity
    {
        public object Activity { get; set; }
    }
}
