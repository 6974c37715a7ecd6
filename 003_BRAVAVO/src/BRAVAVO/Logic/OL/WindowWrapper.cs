using System;
using System.Windows.Forms;

namespace BRAVAVO.Logic.OL
{
    /// <summary>
    /// Adapts a raw window handle so it can be passed where Windows Forms expects an owner window,
    /// for example as the parent of a message box.
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
		private IntPtr _hwnd;

		/// <summary>
		/// Konstruktor Form const
		/// </summary>
		/// <param name="handle">Window-handle</param>
		public WindowWrapper(IntPtr handle)
		{
			_hwnd = handle;
		}

		// Callers that name the owner-window look-up here get OutlookUtility's.
		public static WindowWrapper GetOutlookMainWindowHandle() => OutlookUtility.GetOutlookMainWindowHandle();

		#region IWin32Window Members

		/// <summary>
		/// Zugriff auf Windows-Handle
		/// </summary>
		public IntPtr Handle
		{
			get { return _hwnd; }
		}

		#endregion
	}
}
