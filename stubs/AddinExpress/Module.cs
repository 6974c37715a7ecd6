// Stands in for Add-in Express's add-in module, the component through which Outlook loads the add-in.
// Outlook's part (connecting, start-up, shut-down, clicks on the add-in's controls) is played by the
// host through Connect and PerformClick.
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
	public enum ADXOfficeHostApp { ohaOutlook }
	public enum OutlookShutdownBehavior { Cleanup }

	public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
	public delegate void ADXSendMessage_EventHandler(object sender, ADXSendMessageEventArgs e);
	public delegate void ADXRibbonBeforeLoad_EventHandler(object sender, ADXRibbonBeforeLoadEventArgs e);

	public class ADXCancelEventArgs : CancelEventArgs
	{
		public ADXCancelEventArgs(bool cancel = false) : base(cancel) { }
	}

	public class ADXSendMessageEventArgs : EventArgs
	{
		public ADXSendMessageEventArgs(int message) { Message = message; }
		public int Message { get; }
	}

	public class ADXRibbonBeforeLoadEventArgs : EventArgs
	{
		public string Xml { get; set; }
	}

	public class ADXAddinModule : Component
	{
		IContainer container;

		public ADXAddinModule() { CurrentInstance = this; }

		public static ADXAddinModule CurrentInstance { get; private set; }
		public object HostApplication { get; private set; }
		public bool RegisterForAllUsers { get; set; }
		public ADXOfficeHostApp SupportedApps { get; set; }
		public OutlookShutdownBehavior OutlookShutdownBehavior { get; set; }

		public event ADXEvents_EventHandler AddinInitialize, AddinStartupComplete, AddinBeginShutdown, AddinFinalize;
		public event ADXSendMessage_EventHandler OnSendMessage;
		public event ADXRibbonBeforeLoad_EventHandler OnRibbonBeforeLoad;

		// Nothing is registered with a host here: the host creates the module itself.
		public static void ADXRegister(Type t) { }
		public static void ADXUnregister(Type t) { }

		protected virtual void OnHostApplicationInitialized() { }
		public virtual IContainer GetContainer() { return container ?? (container = new Container()); }
		public virtual void UninstallControls() { }

		public void SendMessage(int msg, IntPtr wParam, IntPtr lParam)
		{
			OnSendMessage?.Invoke(this, new ADXSendMessageEventArgs(msg));
		}

		// The Outlook stand-in draws no windows: explorers and inspectors share one hidden window, so owned forms have a real owner.
		public IntPtr GetOutlookWindowHandle(object window)
		{
			return (window as IWin32Window)?.Handle ?? (window == null ? IntPtr.Zero : (outlookWindow ?? (outlookWindow = new Form())).Handle);
		}

		static Form outlookWindow;

		// Outlook's part: connects the module to the host application and runs its start-up.
		public void Connect(object hostApplication)
		{
			HostApplication = hostApplication;
			OnHostApplicationInitialized();
			Connector.Connect(this, hostApplication);
			AddinInitialize?.Invoke(this, EventArgs.Empty);
			var e = new ADXRibbonBeforeLoadEventArgs { Xml = BuildRibbonXml() };
			OnRibbonBeforeLoad?.Invoke(this, e);
			AddinStartupComplete?.Invoke(this, EventArgs.Empty);
		}

		internal void Shutdown()
		{
			AddinBeginShutdown?.Invoke(this, EventArgs.Empty);
			AddinFinalize?.Invoke(this, EventArgs.Empty);
		}

		// Outlook's part: a user's click on the control held in the module's field `name`; "menu/2" opens
		// the menu and clicks its third item. True when a handler cancelled the built-in command.
		public bool PerformClick(string name, object context = null)
		{
			string[] path = name.Split('/');
			object control = GetType().GetField(path[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(this);
			for (int i = 1; i < path.Length; i++)
			{
				((IADXClickable)control).PerformClick(context);
				control = ((ADXRibbonContainer)control).Controls[int.Parse(path[i])];
			}
			return ((IADXClickable)control).PerformClick(context);
		}

		string BuildRibbonXml()
		{
			var xml = new StringBuilder("<customUI xmlns=\"http://schemas.microsoft.com/office/2009/07/customui\">" + Environment.NewLine + "<ribbon>" + Environment.NewLine + "<tabs>" + Environment.NewLine);
			foreach (ADXRibbonTab tab in GetContainer().Components.OfType<ADXRibbonTab>())
				AppendXml(xml, tab);
			return xml.Append("</tabs>" + Environment.NewLine + "</ribbon>" + Environment.NewLine + "</customUI>").ToString();
		}

		static void AppendXml(StringBuilder xml, ADXRibbonComponent c)
		{
			string tag = c is ADXRibbonTab ? "tab" : c is ADXRibbonGroup ? "group" : c is ADXRibbonMenu ? "menu" : c is ADXRibbonMenuSeparator ? "menuSeparator" : (c as ADXRibbonButton)?.ToggleButton == true ? "toggleButton" : "button";
			string idMso = (c as ADXRibbonTab)?.IdMso;
			xml.Append("<" + tag + (idMso != null ? " idMso=\"" + SecurityElement.Escape(idMso) : " id=\"" + SecurityElement.Escape(c.Id)) + "\"");
			if (c.Caption != null)
				xml.Append(" label=\"" + SecurityElement.Escape(c.Caption) + "\"");
			if (!c.Visible)
				xml.Append(" visible=\"false\"");
			var container = c as ADXRibbonContainer;
			if (container == null)
			{
				xml.Append(" />" + Environment.NewLine);
				return;
			}
			xml.Append(">" + Environment.NewLine);
			foreach (ADXRibbonComponent child in container.Controls)
				AppendXml(xml, child);
			xml.Append("</" + tag + ">" + Environment.NewLine);
		}
	}
}
