namespace PritaRo
{
    public interface IWizardPage
    {
        /// <summary>
        /// Hook for work that must run before the page appears.
        /// </summary>
        void BeforeAppearing();
    }
}
