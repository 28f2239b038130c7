/*
 * Registered with DependencyService; ComputeHash returns the 20-byte SHA-1 digest of its input,
 * and a null input throws.
 */
using System.Security.Cryptography;

[assembly: Xamarin.Forms.Dependency(typeof(PritaRo.Droid.CryptographyService))]

namespace PritaRo.Droid
{
	public class CryptographyService : ICryptographyService
	{
		public CryptographyService()
		{

		}

		public byte[] ComputeHash(byte[] result)
		{

			byte[] hash = new SHA1Managed().ComputeHash(result);
			return hash;
		}
	}
}
