// Stands in for Add-in Express's command-bar components (toolbars, context menus, buttons, built-in
// controls): they hold what the designer sets and raise their events when the host clicks them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
	public enum ADXMsoButtonState { adxMsoButtonUp, adxMsoButtonDown }
	public enum ADXMsoButtonStyle { adxMsoButtonIconAndCaption, adxMsoButtonIconAndCaptionBelow }

	public delegate void ADXClick_EventHandler(object sender);
	public delegate void ADXActionEx_EventHandler(object sender, ADXCancelEventArgs e);

	public class ADXCommandBarControl : Component
	{
		public ADXCommandBarControl(IContainer container) { container?.Add(this); }
		public string ControlTag { get; set; }
		public bool Visible { get; set; } = true;
		public bool BeginGroup { get; set; }
		public bool Temporary { get; set; }
		public int UpdateCounter { get; set; }
	}

	public class ADXCommandBarButton : ADXCommandBarControl, IADXClickable
	{
		public ADXCommandBarButton(IContainer container) : base(container) { }
		public int Image { get; set; } = -1;
		public ImageList ImageList { get; set; }
		public Color ImageTransparentColor { get; set; }
		public ADXMsoButtonStyle Style { get; set; }
		public ADXMsoButtonState State { get; set; }
		public event ADXClick_EventHandler Click;
		bool IADXClickable.PerformClick(object context) { Click?.Invoke(this); return false; }
	}

	public class ADXCommandBar : Component
	{
		public ADXCommandBar(IContainer container) { container?.Add(this); }
		public string CommandBarTag { get; set; }
		public List<ADXCommandBarControl> Controls { get; } = new List<ADXCommandBarControl>();
		public bool Temporary { get; set; }
		public int UpdateCounter { get; set; }
	}

	public class ADXOlInspectorCommandBar : ADXCommandBar
	{
		public ADXOlInspectorCommandBar(IContainer container) : base(container) { }
	}

	public class ADXContextMenu : ADXCommandBar
	{
		public ADXContextMenu(IContainer container) : base(container) { }
		public ADXOfficeHostApp SupportedApp { get; set; }
		public ADXOfficeHostApp SupportedApps { get; set; }
	}

	public class ADXBuiltInControl : Component, IADXClickable
	{
		public ADXBuiltInControl(IContainer container) { container?.Add(this); }
		public object CommandBar { get; set; }
		public string ControlTag { get; set; }
		public int Id { get; set; }
		public event ADXActionEx_EventHandler ActionEx;

		// Runs before the built-in command with this Id; true when a handler cancelled it.
		bool IADXClickable.PerformClick(object context)
		{
			var e = new ADXCancelEventArgs();
			ActionEx?.Invoke(this, e);
			return e.Cancel;
		}
	}
}
