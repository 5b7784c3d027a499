/*
 * Copies drawing fields between the server response model, the offline model and the in-app
 * Drawing. Each overload writes into the caller's target and returns that same instance. The two
 * list-view overloads first run the matching Drawing overload on the target, then fill the fields
 * that only the list view has.
 */
using GalroVan.Data.Models;

namespace GalroVan.Data
{
    public class DrawingMapper
    {
        /// <summary>
        /// Response Ids are nullable, and GetValueOrDefault turns a missing Id into 0. PreviewData
        /// is not copied here, so the target keeps whatever preview it already had.
        /// </summary>
        public static Drawing Map(Drawing target, DrawingResponseModel source)
        {
            target.Id = source.Id.GetValueOrDefault();
            target.ProjectId = source.ProjectId;
            target.StructureNodeId = source.StructureNodeId;
            target.Caption = source.Caption;
            target.Width = source.Width;
            target.Height = source.Height;
            target.TileWidth = source.TileWidth;
            target.TileHeight = source.TileHeight;
            target.IsDefault = source.IsDefault;
            target.Size = source.Size;

            return target;
        }

        /// <summary>
        /// Unlike the response overload, this one also copies PreviewData.
        /// </summary>
        public static Drawing Map(Drawing target, DrawingOfflineModel source)
        {
            target.Id = source.Id;
            target.ProjectId = source.ProjectId;
            target.StructureNodeId = source.StructureNodeId;
            target.Caption = source.Caption;
            target.Width = source.Width;
            target.Height = source.Height;
            target.TileWidth = source.TileWidth;
            target.TileHeight = source.TileHeight;
            target.IsDefault = source.IsDefault;
            target.PreviewData = source.PreviewData;
            target.Size = source.Size;
            return target;
        }

        public static DrawingOfflineModel Map(DrawingOfflineModel target, Drawing source)
        {
            target.Id = source.Id;
            target.ProjectId = source.ProjectId;
            target.StructureNodeId = source.StructureNodeId;
            target.Caption = source.Caption;
            target.Width = source.Width;
            target.Height = source.Height;
            target.TileWidth = source.TileWidth;
            target.TileHeight = source.TileHeight;
            target.IsDefault = source.IsDefault;
            target.PreviewData = source.PreviewData;
            target.Size = source.Size;

            return target;
        }

        /// <summary>
        /// Relies on DrawingListViewModel being a Drawing and DrawingListResponseModel being a
        /// DrawingResponseModel. The base overload returns the same object it was given, so the
        /// cast back always yields the original list view model.
        /// </summary>
        public static DrawingListViewModel Map(DrawingListViewModel target, DrawingListResponseModel source)
        {
            target = (DrawingListViewModel)Map((Drawing)target, (DrawingResponseModel) source);
            target.StructureNodeFullName = source.StructureNodeFullName;
            target.TicketsCount = source.TicketsCount;

            return target;
        }

        public static DrawingListViewModel Map(DrawingListViewModel target, DrawingOfflineModel source)
        {
            target = (DrawingListViewModel)Map((Drawing)target, source);
            // Offline data carries no structure node path or ticket count, so these are reset to
            // empty and zero instead of keeping values from earlier data.
            target.StructureNodeFullName = "";
            target.TicketsCount = 0;

            return target;
        }
    }
}
