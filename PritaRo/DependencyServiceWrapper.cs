namespace PritaRo.SourceCode.DependencyService
{
    /// <summary>
    /// Xamarin.Forms' DependencyService behind IDependencyService, so a caller can be given other
    /// services.
    /// </summary>
    public class DependencyServiceWrapper : IDependencyService
    {
        public T Get<T>() where T : class
        {
            return Xamarin.Forms.DependencyService.Get<T>();
        }
    }
}
