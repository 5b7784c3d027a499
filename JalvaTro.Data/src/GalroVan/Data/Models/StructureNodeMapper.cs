/*
 * Converts structure nodes between three shapes: the server reply model, the in-memory
 * StructureNode and the SQLite offline model. Each Map overload fills the target it is given and
 * returns it. Each one builds a fresh drawing list by running DrawingMapper on every drawing of
 * the source. Reply data converts only into StructureNode, while StructureNode and the offline
 * model convert in both directions.
 */
using System.Collections.Generic;
using GalroVan.Data.Models;

namespace GalroVan.Data.Models
{
    public class StructureNodeMapper
    {
        public static StructureNode Map(StructureNode target, StructureNodeResponseModel source)
        {
            // A reply without an id maps to Id 0.
            target.Id = source.Id.GetValueOrDefault();
            target.ProjectId = source.ProjectId;
            target.ParentId = source.ParentId;
            target.Name = source.Name;
            target.FullName = source.FullName;
            target.Invalidated = source.Invalidated;
            // DrawingsCount is copied as given and is not recomputed from the drawing list, so the
            // two can differ.
            target.DrawingsCount = source.DrawingsCount;
            var drawings = new List<Drawing>();
            // A missing Drawings list, as the key is optional in the reply, maps to an empty list.
            if (source.Drawings != null)
            {
                foreach (var drawing in source.Drawings)
                {
                    drawings.Add(DrawingMapper.Map(new Drawing(), drawing));
                }
            }
            target.Drawings = drawings;
            return target;
        }

        public static StructureNode Map(StructureNode target, StructureNodeOfflineModel source)
        {
            target.Id = source.Id;
            target.ProjectId = source.ProjectId;
            target.ParentId = source.ParentId;
            target.Name = source.Name;
            target.FullName = source.FullName;
            target.Invalidated = source.Invalidated;
            target.DrawingsCount = source.DrawingsCount;
            var drawings = new List<Drawing>();
            // Drawings is not a stored column and can be null after a load; null maps to an empty
            // list.
            foreach (var drawing in source.Drawings ?? new List<DrawingOfflineModel>())
            {
                drawings.Add(DrawingMapper.Map(new Drawing(), drawing));
            }
            target.Drawings = drawings;
            return target;
        }

        public static StructureNodeOfflineModel Map(StructureNodeOfflineModel target, StructureNode source)
        {
            target.Id = source.Id;
            // A StructureNode without a ProjectId is stored with ProjectId 0.
            target.ProjectId = source.ProjectId.GetValueOrDefault();
            target.ParentId = source.ParentId;
            target.Name = source.Name;
            target.FullName = source.FullName;
            target.Invalidated = source.Invalidated;
            target.DrawingsCount = source.DrawingsCount;
            var drawings = new List<DrawingOfflineModel>();
            // Requires source.Drawings to be non-null.
            foreach (var drawing in source.Drawings)
            {
                drawings.Add(DrawingMapper.Map(new DrawingOfflineModel(), drawing));
            }
            target.Drawings = drawings;
            return target;
        }
    }
}
