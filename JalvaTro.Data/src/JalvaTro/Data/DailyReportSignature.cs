/*
 * Adds a signer name and a nullable signing time to BaseModel.
 */
using GalroVan.Data;
using System;

namespace JalvaTro.Data
{
    public class DailyReportSignature : BaseModel
    {
        public string Name { get; set; }
        public DateTime? SignedAt { get; set; }
    }
}
