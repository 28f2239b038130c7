/*
 * Registers an empty IDVRDiagnosticService implementation with the Xamarin.Forms
 * DependencyService.
 */
[assembly: Xamarin.Forms.Dependency(typeof(PritaRo.Droid.DVRDiagnosticService))]

namespace PritaRo.Droid
{
	public class DVRDiagnosticService : IDVRDiagnosticService
	{
		public DVRDiagnosticService()
		{
		}
	}
}
