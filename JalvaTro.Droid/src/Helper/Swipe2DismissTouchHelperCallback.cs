/*
 * Lets MvvmCross-bound RecyclerView rows be swiped left to delete. Each row's DataContext is cast
 * to IHaveDeleteCommand: its CanDelete decides per row whether swiping is allowed, and its Delete
 * runs when a swipe completes. Every row's DataContext must implement that interface, or the casts
 * throw.
 */
using Android.Content;
using Android.Graphics;
using MvvmCross.DroidX.RecyclerView;
using AndroidX.RecyclerView.Widget;
using System;
using Android.Runtime;
using JalvaTro.Core.Classes;

namespace JalvaTro.Droid.Helper
{
    public class Swipe2DismissTouchHelperCallback : ItemTouchHelper.SimpleCallback
    {
        IMvxRecyclerAdapter Adapter;

        public Swipe2DismissTouchHelperCallback(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Zero drag directions and only leftward swipes.
        /// </summary>
        public Swipe2DismissTouchHelperCallback(IMvxRecyclerAdapter adapter) : base(0, (int)ItemTouchHelper.Left)
        {
            Adapter = adapter;
        }

        public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
        {
            // Returning false means rows are never reordered by dragging.
            return false;
        }

        public override int GetSwipeDirs(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {

            // Returning zero swipe directions turns swiping off for rows whose item cannot be
            // deleted.
            if (!((IHaveDeleteCommand)((MvxRecyclerViewHolder)viewHolder).DataContext).CanDelete)
                return 0;

            return base.GetSwipeDirs(recyclerView, viewHolder);
        }

        /// <summary>
        /// Runs once a swipe has completed, which here is always to the left; the row's item
        /// removes itself through Delete.
        /// </summary>
        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {

            ((IHaveDeleteCommand)((MvxRecyclerViewHolder)viewHolder).DataContext).Delete();

        }

        public override void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);
        }

        public override void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState)
        {

            base.OnSelectedChanged(viewHolder, actionState);
        }
    }
}
