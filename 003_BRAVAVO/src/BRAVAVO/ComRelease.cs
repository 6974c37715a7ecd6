// On Mono, Marshal.ReleaseComObject throws for an object that is no COM object, as the Outlook
// stand-in's are. The add-in's calls in these namespaces come here and release only COM objects.
namespace BRAVAVO
{
	internal static class Marshal
	{
		internal static int ReleaseComObject(object o)
		{
			return System.Runtime.InteropServices.Marshal.IsComObject(o) ? System.Runtime.InteropServices.Marshal.ReleaseComObject(o) : 0;
		}
	}
}

namespace Support
{
	internal static class Marshal
	{
		internal static int ReleaseComObject(object o)
		{
			return BRAVAVO.Marshal.ReleaseComObject(o);
		}
	}
}
