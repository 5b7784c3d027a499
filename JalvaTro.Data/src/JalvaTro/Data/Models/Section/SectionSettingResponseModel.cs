/*
 * A single section setting, whose value is an untyped object.
 */
namespace JalvaTro.Data.Models.Section
{
    public class SectionSettingResponseModel
    {
        public int SectionId { get; set; }
        public string Key { get; set; }
        public object Value { get; set; }

    }
}
