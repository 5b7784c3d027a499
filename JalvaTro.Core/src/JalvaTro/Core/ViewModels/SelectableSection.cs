/*
 * Pairs a diary section with the flag saying whether it is chosen for copying.
 */
using MvvmCross.ViewModels;
using System;
using JalvaTro.Data;

namespace JalvaTro.Core.ViewModels
{
    public class SelectableSection : MvxNotifyPropertyChanged
    {
        public Section Section { get; set; }
        public Boolean IsSelected { get; set; }
    }
}
