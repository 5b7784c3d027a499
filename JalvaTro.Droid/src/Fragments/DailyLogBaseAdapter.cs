/*
 * Lays out the views of each list row from a Section's field definitions. A new row view first
 * sorts the section's fields by Order. SortLayoutFields then hides read-only fields and flows the
 * rest left to right. Each field's Size is a percentage of the parent width, and a new row starts
 * when the running total passes 100. View ids come from _fieldsDictionary, keyed by field name,
 * with an optional "<name>Description" key for the caption TextView. Fields with no id are
 * skipped.
 */
using System.Collections.Generic;

using Android.Content;
using Android.Widget;

using JalvaTro.Data;
using JalvaTro.Data.Models;

using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using Android.Views;

namespace JalvaTro.Droid.Fragments
{
    public class DailyLogBaseAdapter : MvxAdapter
    {
        protected Context _context;
        protected Section _section;
        /// <summary>
        /// Not assigned here, so it must hold the view ids before any row is bound.
        /// </summary>
        protected Dictionary<string, int> _fieldsDictionary;
        public DailyLogBaseAdapter(Context context, IMvxAndroidBindingContext bindingContext, Section section) : base(context, bindingContext)
        {
            this._context = context;
            this._section = section;
        }

        /// <summary>
        /// Walks _section.Fields in their current order. prevId is the last placed view and rowSize
        /// is the running percentage of the current row.
        /// </summary>
        protected void SortLayoutFields(Section section, Dictionary<string, int> fieldsDictionary, View view, int parentWidth = 0)
        {
            int prevId = 0, currId;
            int rowSize = 0;
            int idDesc;

            foreach (var item in _section.Fields)
            {
                if (!fieldsDictionary.TryGetValue(item.Name + "Description", out idDesc))
                {
                    // 0 means the field has no caption view.
                    idDesc = 0;
                }

                if (fieldsDictionary.TryGetValue(item.Name, out currId))
                {
                    // Read-only fields and their captions are hidden and add nothing to rowSize.
                    if (item.Mode == SectionFieldMode.ReadOnly)
                    {
                        if(idDesc != 0)
                        {
                            view.FindViewById(idDesc).Visibility = ViewStates.Gone;
                        }
                        view.FindViewById(currId).Visibility = ViewStates.Gone;
                        continue;
                    }

                    rowSize += item.Size;

                    // The first visible field anchors the flow and keeps its position from the
                    // layout. It gets a new width only when it has a caption view.
                    if (prevId == 0)
                    {
                        prevId = currId;

                        if(idDesc != 0)
                        {
                            view.FindViewById<TextView>(idDesc).Text = item.Caption;

                            RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(view.FindViewById(currId).LayoutParameters);
                            // Integer division truncates first. A parent of 1080 px and Size 50
                            // give (1080/100)*50 = 500. An unmeasured parent of width 0 gives 0.
                            layoutParams.Width = (parentWidth / 100) * (item.Size);
                            view.FindViewById(currId).LayoutParameters = layoutParams;                        
                        }

                        continue;
                    }

                    int id = currId;
                    if(idDesc != 0)
                    {
                        view.FindViewById<TextView>(idDesc).Text = item.Caption;
                    }

                    RelativeLayout.LayoutParams currentLP = new RelativeLayout.LayoutParams(view.FindViewById(id).LayoutParameters);
                    currentLP.Width = (parentWidth / 100) * (item.Size);
                    // Example with sizes 50, 30, 40: 50 anchors, 80 goes right of it, and 120
                    // resets rowSize to 40 and is placed below the 30-wide view, not below the row
                    // start.
                    if (rowSize <= 100)
                    {
                        currentLP.AddRule(LayoutRules.RightOf, prevId);
                        currentLP.AddRule(LayoutRules.AlignBottom, prevId);
                    }
                    else
                    {
                        rowSize = item.Size;
                        currentLP.AddRule(LayoutRules.Below, prevId);
                    }

                    view.FindViewById(id).LayoutParameters = currentLP;

                    prevId = id;
                }
            }
        }

        protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            if (convertView == null)
            {
                convertView = base.GetBindableView(convertView, dataContext, parent, templateId);
                // Sorts the shared list in place, so every later row sees this order. List.Sort is
                // unstable for equal Order values.
                this._section.Fields.Sort(delegate (SectionField s1, SectionField s2)
                {
                    return s1.Order.CompareTo(s2.Order);
                });

                SortLayoutFields(this._section, this._fieldsDictionary, convertView, parent.Width);
            }
            else
            {
                // Recycled views are laid out again on every bind, so widths follow the current
                // parent.
                SortLayoutFields(this._section, this._fieldsDictionary, convertView, parent.Width);
            }

            // The base receives the prepared, now non-null view together with dataContext.
            return base.GetBindableView(convertView, dataContext, parent, templateId);
        }
    }
}
