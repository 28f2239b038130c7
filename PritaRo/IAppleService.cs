namespace PritaRo
{
    /// <summary>
    /// Platform actions: copy text to the clipboard and open the settings app.
    /// </summary>
    public interface IAppleService
    {
        void SetClipboard(string textToSet);
        void OpenSettings();
    }
}
