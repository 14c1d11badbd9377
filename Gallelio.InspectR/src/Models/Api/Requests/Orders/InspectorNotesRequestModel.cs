/*
 * Carries the inspector's notes text as a request body.
 */
namespace Gallelio.InspectR.Models.Api.Requests.Orders
{
    public class InspectorNotesRequestModel
    {
        public string InspectorNotes { get; set; }
    }
}
