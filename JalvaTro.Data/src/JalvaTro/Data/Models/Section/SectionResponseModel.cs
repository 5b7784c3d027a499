/*
 * A section as returned by the server, with its type, names, order, data permission flag and
 * arrays of fields and settings.
 */
namespace JalvaTro.Data.Models.Section
{
    public class SectionResponseModel
    {
        public int DiaryId { get; set; }
        public int Id { get; set; }
        public int Type { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public int Order { get; set; }
        public bool CanMakeData { get; set; }
        public SectionFieldResponseModel[] Fields { get; set; }
        public SectionSettingResponseModel[] Settings { get; set; }
    }
}
