/*
 * Holds the id given to a reported error, which is null when none is given.
 */
namespace Gallelio.InspectR.Models.Api.Responses.Logging
{
    public class ReportErrorResponseModel
    {
        public int? ErrorId { get; set; }
    }
}
