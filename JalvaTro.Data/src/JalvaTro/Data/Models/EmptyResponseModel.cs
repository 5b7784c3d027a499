namespace JalvaTro.Data.Models
{
    /// <summary>
    /// Represents a response model for server endpoints that return 204 No Content
    /// </summary>
    public class EmptyResponseModel
    {
        /// <summary>
        /// Gives callers a model to deserialize into when the response body is empty.
        /// </summary>
        public EmptyResponseModel()
        {

        }
    }
}
