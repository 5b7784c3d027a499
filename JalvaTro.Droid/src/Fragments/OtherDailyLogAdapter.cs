/*
 * Binds each daily log entry row in a recycler list, adding two things the row template does not
 * hold: a drop-down button that opens a popup menu, and a strip of attachment thumbnails. The
 * popup is built from the main view model's context menu items that are visible for that entry,
 * and a chosen item runs its command. Thumbnail taps and long presses go to the owner view model's
 * attachment commands. Both containers are emptied on each bind because rows are recycled, and the
 * base binding runs last.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Commands;
using MvvmCross.Converters;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using GalroVan.Data.Classes;
using Serilog;
using System.Threading.Tasks;
using JalvaTro.Core.ViewModels;
using JalvaTro.Core.Classes;
using JalvaTro.Droid.Classes;
using Android.Util;
using Java.Lang.Reflect;
using System.Text;
using MvvmCross.Plugin.File;

namespace JalvaTro.Droid.Fragments
{
	public class OtherDailyLogAdapter : MvxRecyclerAdapter
	{
		protected Context _context;
		protected IMvxAndroidBindingContext _bindingContext;


		public OtherDailyLogAdapter (Context context,
								   IMvxAndroidBindingContext bindingContext,
								   Data.Section section) : base(bindingContext)
        {
			_context = context;
			_bindingContext = bindingContext;
		}

		/// <summary>
		/// Waits for the entry to load the preview, then decodes the preview bytes into a bitmap
		/// and swaps it into the image view.
		/// </summary>
		private async Task LoadingImg(ImageView img, OtherEntryViewItem entry, Data.EntryAttachment attachment)
		{
			await entry.LoadPreview(attachment);

			img.SetScaleType(ImageView.ScaleType.CenterCrop);
			img.SetImageBitmap(BitmapFactory.DecodeByteArray(attachment.Preview.Data, 0, attachment.Preview.Data.Length));
			img.Invalidate();
		}

		public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
		{
			var dataContext = GetItem(position);
			var ItemOtherContextMenu = holder.ItemView.FindViewById<RelativeLayout>(Resource.Id.ItemOtherContextMenu);
			ItemOtherContextMenu.RemoveAllViews();

			// Thread views get no menu button, and their menu container is left empty.
			if (!((OtherEntryViewItem)dataContext).IsThreadView)
            {
				var menuBtn = new ImageView(holder.ItemView.Context)
				{
					Id = View.GenerateViewId()
				};
				menuBtn.SetImageResource(Resource.Drawable.ic_arrow_drop_down);
				float density = holder.ItemView.Context.Resources.DisplayMetrics.Density;
				var width = holder.ItemView.Context.Resources.DisplayMetrics.WidthPixels;

				//popup management
				menuBtn.Click += (sender, e) =>
					 {
						 var popup = new PopupMenu(new ContextThemeWrapper(_context, Resource.Style.popup_style), ItemOtherContextMenu);

						 	var popupMenu = popup.MenuInflater;

						 // Menu items come from the main view model, which the code casts to
						 // OtherDailyLogViewModel. Item ids double as the menu order.
						 var menuItemList = ((OtherDailyLogViewModel)((OtherEntryViewItem)dataContext).MainViewModel).ContextMenuItems;
						 foreach (ToolBarMenuItem<OtherEntryViewItem> item in menuItemList)
						 {
							 if ((item.VisibilityFunc == null || item.VisibilityFunc((OtherEntryViewItem)dataContext)))
							 {
								 var menuItem = popup.Menu.Add(item.GroupId, item.Id, item.Id, item.Caption);
								 if (!String.IsNullOrEmpty(item.Icon))
								 {
									 // Looks up the icon as a drawable resource by its name. If no
									 // resource matches, GetIdentifier returns 0.
									 var iconId = holder.ItemView.Context.Resources.GetIdentifier(item.Icon, "drawable", "com.elterel.buildary_online");
									 menuItem.SetIcon(iconId);
								 }
                                 
							 }
						 }

						 popup.MenuItemClick += (s2, arg2) =>
						 {
							 // Finds the clicked item by id in the full list, not only among the
							 // visible ones. Items with CommandWithResult get the entry as a
							 // parameter; the others run their plain Command.
							 var commandItem = menuItemList.Find(x => x.Id == arg2.Item.ItemId);
							 if (commandItem.CommandWithResult != null)
							 {
                                 try
                                 {
									 Serilog.Log.Information($"menu.MenuItemClick CommandWithResult {((OtherEntryViewItem)dataContext).ToString()} - {commandItem.Caption}");
								 }
                                 catch { }
								 commandItem.CommandWithResult.Execute((OtherEntryViewItem)dataContext);
							 }
							 else
							 {
                                 try
                                 {
									 Serilog.Log.Information($"menu.MenuItemClick Command {((OtherEntryViewItem)dataContext).ToString()} - {commandItem.Caption}");
								 }
								 catch { }
                                 commandItem.Command.Execute();
							 }
						 };

						 // Uses reflection on PopupMenu's internal helper to make item icons show.
						 // If that fails, the exception is swallowed and the menu still opens
						 // without icons.
						 try
						 {
							 var fields = popup.Class.GetDeclaredField("mPopup");
							 fields.Accessible = true;

							 var menuPopupHelper = fields.Get(popup);
							 menuPopupHelper.Class.GetDeclaredMethod("setForceShowIcon", new Java.Lang.Class[] { Java.Lang.Boolean.Type }).Invoke(menuPopupHelper, new Java.Lang.Object[] { true });

						 }
						 catch (Exception)
						 {
						 }

						 popup.Show();

					 };
				
				ItemOtherContextMenu.AddView(menuBtn);
				// Sets the button to 30 dp square in pixels; at density 2 it is 60 × 60 px.
				menuBtn.LayoutParameters.Height = (int)(60*density*0.5);
				menuBtn.LayoutParameters.Width = (int)(60*density*0.5);
				menuBtn.SetPadding(10, 10, 10, 10);
			}

			var linearLayoutOtherAttachment = holder.ItemView.FindViewById<LinearLayout>(Resource.Id.linearLayoutOtherAttachment);
			// Cleared on every bind so thumbnails from the recycled row's earlier entry are not
			// kept.
			linearLayoutOtherAttachment.RemoveAllViews();

			if (((OtherEntryViewItem)dataContext).AttachmentsCount > 0){
				// Attachments marked Deleted are skipped even though AttachmentsCount is above
				// zero.
				var attachments = ((OtherEntryViewItem)dataContext).Attachments.Where(p => p.EditState != EditState.Deleted);
				foreach (var item in attachments)
				{
					//Wrap
					LinearLayout.LayoutParams paramsAttachment = new LinearLayout.LayoutParams(340, 340);
					RelativeLayout relLayoutAttachment = new RelativeLayout(linearLayoutOtherAttachment.Context);
					paramsAttachment.SetMargins(4, 4, 8, 4);
					relLayoutAttachment.LayoutParameters = paramsAttachment;
					//Button Attachment
					RelativeLayout.LayoutParams paramsButton = new RelativeLayout.LayoutParams(300, 300);
					paramsButton.AddRule(LayoutRules.AlignParentLeft);
					paramsButton.AddRule(LayoutRules.AlignParentTop);
					ImageView imgAttachment = new ImageView(holder.ItemView.Context)
					{
						Id = View.GenerateViewId()
					};
					imgAttachment.LayoutParameters = paramsButton;
					imgAttachment.SetBackgroundResource(Resource.Drawable.back_img);
					imgAttachment.ClipToOutline = true;

					// Chooses one of three paths: decode the preview bytes already loaded, start
					// loading an available preview, or show a mime-type icon derived from the file
					// name.
					if (item.Preview != null && item.Preview.Data != null)
					{
						imgAttachment.SetScaleType(ImageView.ScaleType.CenterCrop);
						imgAttachment.SetImageBitmap(BitmapFactory.DecodeByteArray(item.Preview.Data, 0, item.Preview.Data.Length));
					}else if (item.PreviewAvailable)
					{
						// This call is not awaited. The mime icon is set straight away, and
						// LoadingImg puts the bitmap in place of it once its awaited load
						// finishes.
						LoadingImg(imgAttachment, (OtherEntryViewItem)dataContext, item);
						imgAttachment.SetScaleType(ImageView.ScaleType.FitCenter);
						imgAttachment.SetImageResource(new DroidMimeTypeToDrawableIconConverter().Convert(MimeMapping.MimeUtility.GetMimeMapping(item.Name)));
					}
                    else
					{
						imgAttachment.SetScaleType(ImageView.ScaleType.FitCenter);
						imgAttachment.SetImageResource(new DroidMimeTypeToDrawableIconConverter().Convert(MimeMapping.MimeUtility.GetMimeMapping(item.Name)));
					}

					imgAttachment.Clickable = true;
					// The handlers capture this entry and attachment. Both cast OwnerViewModel to
					// BaseAttachmentDailyLogViewModel.
					imgAttachment.Click += async (s, args) =>
					{

						await ((BaseAttachmentDailyLogViewModel)((OtherEntryViewItem)dataContext).OwnerViewModel).ShowAttachmentCommand.ExecuteAsync(item);
					};

					imgAttachment.LongClick += async (s, args) =>
					{
						await ((BaseAttachmentDailyLogViewModel)((OtherEntryViewItem)dataContext).OwnerViewModel).ActionAttachmentCommand.ExecuteAsync(item);

					};
					relLayoutAttachment.AddView(imgAttachment);
					linearLayoutOtherAttachment.AddView(relLayoutAttachment);
				}
			}

			// The base binding runs after the dynamic views are built.
			base.OnBindViewHolder(holder, position);
		}
	}
}
