/*
 * JSON envelope for a single-drawing reply. It maps the "drawing" key onto a DrawingResponseModel,
 * which stays null if the key is absent.
 */
using  Newtonsoft.Json;
using GalroVan.Data;

namespace GalroVan.Data.Models
{
    public class GetDrawingResponseModel
    {
        public GetDrawingResponseModel() {
        }
        public GetDrawingResponseModel(DrawingResponseModel drawing = default(DrawingResponseModel))
        {
            this.Drawing = drawing;
        }
        [JsonProperty(PropertyName = "drawing")]
        public DrawingResponseModel Drawing { get; set; }

    }
}
