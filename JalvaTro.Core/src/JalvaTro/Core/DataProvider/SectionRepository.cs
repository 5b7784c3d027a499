/*
 * Reads a diary's sections with their fields and returns both levels sorted by Order.
 */
using JalvaTro.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace JalvaTro.Core.DataProvider
{
    public class SectionRepository : RepositoryAsync<SectionOfflineModel>, IRepositoryAsync<SectionOfflineModel>, ISectionRepository
    {

        public SectionRepository(ISQLiteDBConnection database)
            : base(database)
        { }


        public async Task<List<SectionOfflineModel>> GetSectionListAsync(int diaryId)
        {
            var result = await this.GetWithChildren(p => p.DiaryId == diaryId);
            foreach (var section in result)
            {
                // Fields must be loaded and non-null here; sorting in memory puts each section's
                // fields in Order sequence.
                section.Fields = section.Fields.OrderBy(o => o.Order).ToList();
            }
            return result.OrderBy(o => o.Order).ToList();
        }
    }
}
