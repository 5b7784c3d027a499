// Stand-in for MvvmCross 7 MvvmCross.Localization and MvvmCross.Binding (not served): the app imports these namespaces
// (Core: using only; Droid's target binding: MvxBindingMode), so each holds its one used or smallest type.
namespace MvvmCross.Localization
{
    public interface IMvxTextProvider
    {
    }
}

namespace MvvmCross.Binding
{
    public enum MvxBindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneTime,
        OneWayToSource
    }
}
