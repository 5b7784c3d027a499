/*
 * JSON form of a mark position, mapping Top and Left to "top" and "left". Newtonsoft.Json uses the
 * parameterless constructor when both exist.
 */
using  Newtonsoft.Json;

namespace GalroVan.Data.Models
{
    public class Mark : IDrawingMark
    {

        [JsonProperty(PropertyName = "top")]
        public float Top { get; set; }

        [JsonProperty(PropertyName = "left")]
        public float Left { get; set; }

        public Mark(float top, float left)
        {
            Top = top;
            Left = left;
        }

        public Mark() { }
    }
}
