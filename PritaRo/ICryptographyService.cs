namespace PritaRo
{
    public interface ICryptographyService
    {
        /// <summary>
        /// Returns the hash of the given bytes; the algorithm is the implementation's choice.
        /// </summary>
        byte[] ComputeHash(byte[] result);
    }
}
