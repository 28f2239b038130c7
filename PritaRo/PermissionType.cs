namespace PritaRo
{
    /// <summary>
    /// Passed to IStreamService.RequestPermission to choose which permission to ask for.
    /// </summary>
    public enum PermissionType { camera, storage, location }
}
