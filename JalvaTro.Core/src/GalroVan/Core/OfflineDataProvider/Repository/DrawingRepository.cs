/*
 * SQLite repository for drawing records and their image tiles, built on RepositoryAsync and its
 * Database connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalroVan.Data.Models;
using JalvaTro.Core.DataProvider;

namespace GalroVan.Core.OfflineDataProvider.Repository
{
	public class DrawingRepository : RepositoryAsync<DrawingOfflineModel>, IDrawingRepository
	{
		public DrawingRepository(ISQLiteDBConnection database)
		: base(database)
		{
		}

        public async Task<List<DrawingOfflineModel>> GetDrawingsListAsync(int projectId)
        {
            return await GetListAsync(t => t.ProjectId == projectId);
        }

		/// <summary>
		/// Any exception from the lookup or from reading Data, such as no matching tile, surfaces
		/// as NotFoundOfflineException.
		/// </summary>
		public async Task<byte[]> GetDrawingTileAsync(int drawingId, int index)
		{
			try
			{
				var tile = await Database.GetAsync<DrawingTileOfflineModel>(t => t.DrawingId == drawingId && t.TileIndex == index);
				return tile.Data;
			}
			catch
			{
				throw new NotFoundOfflineException();
			}
		}

		public async Task<int> InsertTileAsync(DrawingTileOfflineModel tile)
		{
			try
			{
				// Removes any tile with the same DrawingId and TileIndex first, so re-inserting
				// replaces the tile rather than duplicating it. A failed delete is ignored and the
				// insert still runs.
				await Database.ExecuteAsync("DELETE from DrawingTileOfflineModel where DrawingId=? and TileIndex=?", tile.DrawingId, tile.TileIndex);
			}
			catch (Exception) { }
			return await Database.InsertAsync(tile);
		}
	}
}
