/*
 * Plain data holders for a menu entry: its text, icon, async command, visibility, enabled state
 * and grouping. The generic subclass adds a typed async command over TReturnObject.
 */
using MvvmCross.Commands;

namespace GalroVan.Core.Classes
{
    public class MyMenuItem
    {
        public string Caption { get; set; }
        public string Hint { get; set; }
        public string Icon { get; set; }
        public IMvxAsyncCommand Command { get; set; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; }
        public int Id { get; set; }
        public int GroupId { get; set; }
        public bool Destructive { get; set; }
    }

    public class MyMenuItem<TReturnObject> : MyMenuItem
    {
        public IMvxAsyncCommand<TReturnObject> CommandWithResult { get; set; }
    }
}
