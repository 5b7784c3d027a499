/*
 * Fills list rows for one section by binding each visible text field of the section, in field
 * order, to a text view found in the row layout. The section's text field names are read once at
 * construction. The layout's fields are read once from the first row that is built. Every row then
 * hides all layout fields, binds and shows only as many as there are text fields, and drops the
 * bindings of a previous owner when a row view is reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Icu.Text;
using Android.Views;
using Android.Widget;
using JalvaTro.Core.ViewModels;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Converters;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.ViewModels;
using JalvaTro.Data;
using JalvaTro.Droid.Classes;

namespace JalvaTro.Droid.Fragments
{
    public class DailyLogBaseAdapter2 : MvxAdapter
    {
        protected Context _context;
        protected Section _section;
        /// <summary>
        /// Filled lazily from the first row view and then shared by all later rows, so every row
        /// must use the same layout.
        /// </summary>
        protected LayoutFieldsDictionary LayoutFields;
        protected List<KeyValuePair<string, int>> LayoutFieldsList;
        protected List<string> TextFieldsName;
        /// <summary>
        /// Maps each reused row view to the binding owner that last bound into it, so old bindings
        /// can be cleared before new ones are added.
        /// </summary>
        private readonly Dictionary<View, IMvxBindingContextOwner> _rowBindingOwners = new Dictionary<View, IMvxBindingContextOwner>();

        public DailyLogBaseAdapter2(Context context,
                                 IMvxAndroidBindingContext bindingContext,
                                 Section section)
			: base(context, bindingContext)
        {
            _context = context;
            _section = section;

            TextFieldsName = TextFieldsFromSection(_section);
        }

        /// <summary>
        /// The sort changes the section's own Fields list in place, ordering it by Order. Only
        /// non-hidden Text fields are kept, so their position here is the index used when pairing
        /// them with layout fields.
        /// </summary>
        private List<string> TextFieldsFromSection(Section section)
        {
            var names = new List<string>();

            if (_section.Fields != null)
            {
                _section.Fields.Sort(delegate (SectionField s1, SectionField s2)
                {
                    return s1.Order.CompareTo(s2.Order);
                });
                foreach (var field in _section.Fields)
                {
                    if (field.SectionType == SectionFieldType.Text && field.Mode != SectionFieldMode.Hidden)
                    {
                        names.Add(field.Name);
                    }
                }
            }
            return names;
        }

        protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {

            var view = CreateBindableView(dataContext, parent, templateId);
            if (convertView == null)
            {
                convertView = base.GetBindableView(convertView, dataContext, parent, templateId);
            }

            // Layout entries are sorted by key, so the i-th text field is paired with the i-th
            // layout entry in key order.
            if (LayoutFields == null)
            {
                LayoutFields = new LayoutFieldsDictionary();
                LayoutFields.FromLayout(convertView);

                LayoutFieldsList = LayoutFields.ToList();

                LayoutFieldsList.Sort(delegate (KeyValuePair<string, int> pair1, KeyValuePair<string, int> pair2)
                {
                    return pair1.Key.CompareTo(pair2.Key);
                });
            }

            if (view is IMvxBindingContextOwner contextOwner)
            {
                // When a recycled row view moves to a new owner, the old owner's bindings are
                // cleared so they stop writing into the shared text views.
                if (_rowBindingOwners.TryGetValue(convertView, out var previousOwner) && previousOwner != contextOwner)
                {
                    previousOwner.BindingContext?.ClearAllBindings();
                }
                _rowBindingOwners[convertView] = contextOwner;

                //Hide All
                for (int i = 0; i < LayoutFieldsList.Count; i++)
                {
                    // Every field starts hidden, so fields left over from an earlier, longer
                    // binding do not stay visible.
                    convertView.FindViewById(LayoutFieldsList[i].Value).Visibility = ViewStates.Gone;
                }

                int numFields;
                // Example: with 3 text fields and 5 layout entries, 3 are bound and shown and the
                // other 2 stay hidden. With 6 text fields and 5 layout entries, the count comes
                // from LayoutFields.
                if (TextFieldsName.Count < LayoutFieldsList.Count)
                {
                    numFields = TextFieldsName.Count;
                }
                else
                {
                    numFields = LayoutFields.Count();
                }


                for (int i = 0; i < numFields; i++)
                {
                    var textView = convertView.FindViewById(LayoutFieldsList[i].Value);
                    // Binds the view's Text property to the view model property named by the
                    // field.
                    contextOwner.CreateBinding(textView).For("Text").To(TextFieldsName[i]).Apply();

                    //Show
                    convertView.FindViewById(LayoutFieldsList[i].Value).Visibility = ViewStates.Visible;
                }

            }
            return convertView;
        }

    }
}
