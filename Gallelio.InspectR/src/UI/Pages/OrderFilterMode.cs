/*
 * Lists order filter choices. None is zero, and the implicit values run ToInspect 1, ToUpload 2,
 * InProgress 3 and DailyQueue 4.
 */
namespace Gallelio.InspectR.UI.Pages
{
    public enum OrderFilterMode
    {
        None = 0,
        ToInspect,
        ToUpload,
        InProgress,
        DailyQueue
    }
}
