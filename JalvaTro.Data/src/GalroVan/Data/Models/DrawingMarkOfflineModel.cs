/*
 * SQLite row for a drawing mark, keyed by an auto-incremented Id and tied to an entry through
 * EntryId.
 */
using SQLite;
using GalroVan.Data.Classes;
using System;
using SQLiteNetExtensions.Attributes;

namespace GalroVan.Data.Models
{
    public class DrawingMarkOfflineModel : IDrawingMark
    {
        public DrawingMarkOfflineModel()
        {

        }
        public DrawingMarkOfflineModel(Int32 entryId, float top, float left)
        {
            EntryId = entryId;
            Top = top;
            Left = left;
        }
        [PrimaryKey, AutoIncrement]
        public Int32 Id { get; set; }
        public Int32 EntryId { get; set; }
        public float Top { get; set; }
        public float Left { get; set; }
        /// <summary>
        /// Defaults to EditState.Unknown, so a mark made by either constructor carries that state
        /// until it is assigned.
        /// </summary>
        public EditState EditState { get; set; } = EditState.Unknown;
    }

}
