/*
 * Result carrying a mapped Project plus DeltaResponseResult's inherited members.
 */
using GalroVan.Data.Classes;
using JalvaTro.Data;

namespace GalroVan.Data
{
    public class GetProjectResult: DeltaResponseResult
    {
        public Project Project { get; set; }
    }
}
