namespace PritaRo
{
    /// <summary>
    /// Declares no members, so implementing it needs nothing beyond the type.
    /// </summary>
    public interface IDVRDiagnosticService
    {
    }
}
