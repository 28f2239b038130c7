namespace PritaRo
{
    /// <summary>
    /// None comes first, so a default value means no category.
    /// </summary>
    public enum ProductCategory { None, Recorder, Camera, Software }
}
