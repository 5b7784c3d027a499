/*
 * Adds a LastUse timestamp to the identity inherited from BaseModel.
 */
using System;
using JalvaTro.Data;
using GalroVan.Data;

namespace GalroVan.Data.Models
{
    public class LastUseProject:BaseModel
    {
        public DateTime LastUse { get; set; }
    }
}
