namespace Gallelio.InspectR.Utility
{
    /// <summary>
    /// Implemented by a page that wants to hear the app's lifecycle; App calls it on the page on
    /// screen.
    /// </summary>
    public interface IApplicationEventHandler
    {
        void OnAppStart();
        void OnAppResume();
        void OnAppSleep();
    }
}
