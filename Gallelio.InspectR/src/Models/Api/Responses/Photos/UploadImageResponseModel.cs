/*
 * Holds an image upload result: a success flag, the stored file id and the new sequence.
 */
namespace Gallelio.InspectR.Models.Api.Responses.Photos
{
    public class UploadImageResponseModel
    {
        public bool Success { get; set; }
        public string BfileId { get; set; }
        public int NewSequence { get; set; }
    }
}
