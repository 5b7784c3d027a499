using System;
using System.Collections.Generic;
using Android.Content;
using AndroidX.Fragment.App;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;
using MvvmCross;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;

namespace JalvaTro.Droid.Fragments
{
    /// <summary>
    /// Pager of the daily log sections: one page per FragmentInfo, titled with the section's short
    /// name (TabLayout.SetupWithViewPager reads it). A page gets its info's view model; when there
    /// is none yet, it is loaded through MvvmCross and linked to the section and the parent daily
    /// log view model, the same way DailyLogFragmentView.OnPageSelected does.
    /// </summary>
    public class DeltaMvxFragmentPagerAdapter : FragmentStatePagerAdapter
    {
        public List<FragmentInfo> Fragments { get; private set; }

        public DeltaMvxFragmentPagerAdapter(Context context, FragmentManager fragmentManager, List<FragmentInfo> fragments) : base(fragmentManager)
        {
            Fragments = fragments;
        }

        public override int Count => Fragments.Count;

        public override Fragment GetItem(int position)
        {
            var info = Fragments[position];

            if (info.ViewModel == null)
            {
                var request = new MvxViewModelRequest(info.ViewModelType, null, null);
                info.ViewModel = (DailyLogBaseViewModel)Mvx.IoCProvider.Resolve<IMvxViewModelLoader>().LoadViewModel(request, null, null);
                info.ViewModel.DailyLogFragmentViewModel = info.DailyLogFragmentViewModel;
                info.ViewModel.Section = info.Section;
            }

            // The page is made from its type; the view model is set before the fragment is
            // created, so OnCreateView already finds it.
            var fragment = (MvxFragment)Activator.CreateInstance(info.FragmentType);
            fragment.ViewModel = info.ViewModel;
            return fragment;
        }

        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            return new Java.Lang.String(Fragments[position].Title);
        }

        /// <summary>
        /// One pager page: its title, fragment and view model types, its section and the parent
        /// daily log view model. ViewModel stays null until the page is first shown or selected.
        /// </summary>
        public class FragmentInfo
        {
            public string Title { get; set; }
            public Type FragmentType { get; set; }
            public Type ViewModelType { get; set; }
            public Section Section { get; set; }
            public DailyLogFragmentViewModel DailyLogFragmentViewModel { get; set; }
            public DailyLogBaseViewModel ViewModel { get; set; }

            public FragmentInfo(string title, Type fragmentType, Type viewModelType, Section section, DailyLogFragmentViewModel dailyLogFragmentViewModel)
            {
                Title = title;
                FragmentType = fragmentType;
                ViewModelType = viewModelType;
                Section = section;
                DailyLogFragmentViewModel = dailyLogFragmentViewModel;
            }
        }
    }
}
