/*
 * Holds two abstract bases for screens opened with a Section as navigation parameter: one returns
 * a BaseModel result and the other a result type chosen by the subclass. Each stores the incoming
 * Section in a property that raises change notification. The Section property is virtual in the
 * first class only.
 */
using JalvaTro.Data;
using JalvaTro.Core.Services;
using MvvmCross.Navigation;
using MvvmCross.Logging;
using GalroVan.Data;

namespace JalvaTro.Core.ViewModels
{
    public abstract class SectionBaseViewModel : BaseViewModel<Section, BaseModel>
    {
        Section _section;

        public SectionBaseViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider)
            : base(navigationService, logProvider)
        {
        }

        public virtual Section Section { get => _section; set => SetProperty(ref _section, value); }

        /// <summary>
        /// Replaces the inherited Prepare, so only the Section is stored and the parameterless base
        /// Prepare is not run.
        /// </summary>
        public override void Prepare(Section parameter)
        {
            Section = parameter;
        }
    }


    public abstract class SectionBaseViewModel<TResult> : BaseViewModel<Section, TResult> where TResult : class
    {
        Section _section;

        public SectionBaseViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider)
            : base(navigationService, logProvider)
        {

        }

        public Section Section { get => _section; set => SetProperty(ref _section, value); }

        /// <summary>
        /// Same as the non-generic variant: Prepare stores the parameter as Section and does
        /// nothing else.
        /// </summary>
        public override void Prepare(Section parameter)
        {
            Section = parameter;
        }
    }
}
