/*
 * Carries the project to open a diary list for, plus a flag saying whether the list was reached
 * from the project list.
 */
using JalvaTro.Data;

namespace JalvaTro.Core.ViewModels
{
    public class DiaryListParams
    {
        public Project Project { get; set; }
        public bool NavigateFromProjectList { get; set; }

        public DiaryListParams(Project project, bool navigateFromProjectList = false)
        {
            Project = project;
            NavigateFromProjectList = navigateFromProjectList;
        }
    }
}
