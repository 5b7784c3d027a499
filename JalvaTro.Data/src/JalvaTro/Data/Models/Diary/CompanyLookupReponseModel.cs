/*
 * Lookup result carrying only a company name.
 */
namespace JalvaTro.Data.Models.Diary
{
    public class CompanyLookupReponseModel
    {
        public string Name { get; set; }
    }
}
