/*
 * Base for response models that carry a success flag, which is set at construction or later.
 */
namespace Gallelio.InspectR.Models.Api.Responses
{
    public class ResponseModelBase
    {
        public ResponseModelBase() { }
        public ResponseModelBase(bool success)
        {
            Success = success;
        }

        public bool Success { get; set; }
    }
}
