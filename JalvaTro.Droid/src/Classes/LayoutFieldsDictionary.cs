/*
 * Walks a view tree depth-first and records, for each descendant with a Tag, the tag's text mapped
 * to the view's Id; the root view itself is never added.
 */
using System;
using System.Collections.Generic;
using Android.Widget;
using Android.Views;
using Microsoft.AppCenter.Crashes;

namespace JalvaTro.Droid.Classes
{
    public class LayoutFieldsDictionary : Dictionary<string, int>
    {
        public virtual void FromLayout(View view)
        {
            if (view is ViewGroup)
            {
                ViewGroup g = (ViewGroup)view;

                for (int i = 0; i < g.ChildCount; i++)
                {
                    try
                    {
                        View cv = g.GetChildAt(i);
                        if (cv.Tag != null)
                        {
                            // A repeated tag makes Add throw; the error is reported to App Center
                            // and, since recursion sits in the same try, that child's subtree is
                            // skipped.
                            this.Add(cv.Tag.ToString(), cv.Id);
                        }
                        FromLayout(cv);
                    }
                    catch (Exception exc)
                    {
                        Crashes.TrackError(exc);
                    }
                }
            }
        }
    }
}
