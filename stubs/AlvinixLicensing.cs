// Stand-in for the AlvinixLicensing package: a licence server that knows no key, so every check is refused.
using PX.Data;

namespace AlvinixLicensing
{
	public class CWLicensingGraph
	{
		public static bool CheckLicense(PXGraph graph, string product) => false;
	}
}
