/*
 * A placeholder class with only an empty constructor and no base.
 */
namespace JalvaTro.Core.ViewModels
{
    public class AttachmentsViewModel
    {
        public AttachmentsViewModel()
        {
        }
    }
}
