/*
 * Describes toolbar menu entries as plain properties: caption, hint, icon, async command,
 * visibility, enabled state, ids and a destructive flag.
 */
using MvvmCross.Commands;
using System;

namespace JalvaTro.Core.Classes
{
    public class ToolBarMenuItem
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
    /// <summary>
    /// Adds a data context of type TReturnObject, a visibility predicate over it and a command that
    /// takes it.
    /// </summary>
    public class ToolBarMenuItem<TReturnObject> : ToolBarMenuItem
    {

        public Func<TReturnObject, bool> VisibilityFunc { get; set; }
        public IMvxAsyncCommand<TReturnObject> CommandWithResult { get; set; }
        public TReturnObject DataContext { get; set; }

    }
}
