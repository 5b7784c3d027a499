/*
 * One signature: the signer's name and a nullable signing time.
 */
using System;

namespace JalvaTro.Data.Models.Day
{
    public class SignatureResponseModel
    {
        public string Name { get; set; }

        public DateTime? SignedAt { get; set; }
    }
}
