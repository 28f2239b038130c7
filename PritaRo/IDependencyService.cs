namespace PritaRo
{
    public interface IDependencyService
    {
        /// <summary>
        /// Resolves an implementation of T; T must be a reference type.
        /// </summary>
        T Get<T>() where T : class;
    }
}
