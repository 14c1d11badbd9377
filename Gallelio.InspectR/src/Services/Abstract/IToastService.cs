/*
 * Shows a brief text message in one of two lengths, defaulting to Short.
 */
namespace Gallelio.InspectR.Services.Abstract
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }
    
    public interface IToastService
    {
        void ShowToast(string message, ToastLength length = ToastLength.Short);
    }
}
