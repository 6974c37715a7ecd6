using System;
using System.Runtime.InteropServices;

namespace EShared {
	public static class NativeMethods {
		// A private message (WM_APP + 1) that asks the running desktop app to show itself.
		public const int WM_SHOWME = 0x8001;

		[DllImport("user32")]
		public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
	}
}
