/*
 * Carries startup values, a project id and two flags, with no logic of its own.
 */
using MvvmCross;

namespace JalvaTro.Core.Classes
{
    [MvvmCross.Preserve]
    public class StartAppState
    {
        public int ProjectId { get; set; }
        public bool ResolveIntentRequest { get; set; }
        public bool UserExistCalled { get; set; }
    }
}
