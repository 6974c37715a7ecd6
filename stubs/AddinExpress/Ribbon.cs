// Stands in for Add-in Express's ribbon components (tabs, groups, buttons, menus, commands): they hold
// what the designer sets and raise their events when the host clicks them (ADXAddinModule.PerformClick).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
	[Flags]
	public enum ADXRibbons { msrOutlookMailRead = 1, msrOutlookMailCompose = 2, msrOutlookExplorer = 4 }
	public enum ADXRibbonXControlSize { Regular, Large }
	public enum ADXRibbonXItemSize { Large = 1 }
	public enum ADXRibbonControlPropertyType { Pressed }

	public interface IRibbonControl { object Context { get; } }

	public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
	public delegate void ADXRibbonPropertyChanging_EventHandler(object sender, ADXRibbonPropertyChangingEventArgs e);
	public delegate void ADXRibbonCreateMenu_EventHandler(object sender, ADXRibbonCreateMenuEventArgs e);
	public delegate void ADXRibbonCommand_EventHandler(object sender, IRibbonControl control, bool pressed, ADXCancelEventArgs e);

	public class ADXRibbonPropertyChangingEventArgs : EventArgs
	{
		public ADXRibbonPropertyChangingEventArgs(ADXRibbonControlPropertyType type, object context, object value) { PropertyType = type; Context = context; Value = value; }
		public ADXRibbonControlPropertyType PropertyType { get; }
		public object Context { get; }
		public object Value { get; set; }
	}

	public class ADXRibbonCreateMenuEventArgs : EventArgs { }

	class RibbonControl : IRibbonControl
	{
		public RibbonControl(object context) { Context = context; }
		public object Context { get; }
	}

	interface IADXClickable { bool PerformClick(object context); }

	public abstract class ADXRibbonComponent : Component, IADXClickable
	{
		protected ADXRibbonComponent(IContainer container) { container?.Add(this); }
		public string Id { get; set; }
		public string Caption { get; set; }
		public bool Visible { get; set; } = true;
		public int Image { get; set; } = -1;
		public ImageList ImageList { get; set; }
		public Color ImageTransparentColor { get; set; }
		/// <summary>
		/// Ribbons is only stored: this stub neither filters controls by it nor writes it into the
		/// ribbon XML, whereas Add-in Express shows a control only in the ribbons it names.
		/// </summary>
		public ADXRibbons Ribbons { get; set; }
		bool IADXClickable.PerformClick(object context) { return Click(context); }
		internal virtual bool Click(object context) { return false; }
	}

	public abstract class ADXRibbonContainer : ADXRibbonComponent
	{
		protected ADXRibbonContainer(IContainer container) : base(container) { }
		public List<ADXRibbonComponent> Controls { get; } = new List<ADXRibbonComponent>();
	}

	public class ADXRibbonTab : ADXRibbonContainer
	{
		public ADXRibbonTab(IContainer container) : base(container) { }
		public string IdMso { get; set; }
		public string Context { get; set; }
		// The stand-in asks the controls for their state on each click, so there is nothing cached to drop.
		public void Invalidate() { }
	}

	public class ADXRibbonGroup : ADXRibbonContainer
	{
		public ADXRibbonGroup(IContainer container) : base(container) { }
	}

	public class ADXRibbonContextMenu : ADXRibbonContainer
	{
		public ADXRibbonContextMenu(IContainer container) : base(container) { }
		public List<string> ContextMenuNames { get; } = new List<string>();
	}

	public class ADXRibbonMenuSeparator : ADXRibbonComponent
	{
		public ADXRibbonMenuSeparator(IContainer container) : base(container) { }
	}

	public class ADXRibbonButton : ADXRibbonComponent
	{
		public ADXRibbonButton(IContainer container) : base(container) { }
		public ADXRibbonXControlSize Size { get; set; }
		public bool ToggleButton { get; set; }
		public bool Pressed { get; set; }
		public int Tag { get; set; }
		public object Tag2 { get; set; }
		public event ADXRibbonOnAction_EventHandler OnClick;
		public event ADXRibbonPropertyChanging_EventHandler PropertyChanging;

		// A toggle button shows the state its PropertyChanging handlers give for the context; a click flips it.
		internal void Show(object context)
		{
			if (!ToggleButton) return;
			var e = new ADXRibbonPropertyChangingEventArgs(ADXRibbonControlPropertyType.Pressed, context, Pressed);
			PropertyChanging?.Invoke(this, e);
			Pressed = (bool)e.Value;
		}

		internal override bool Click(object context)
		{
			Show(context);
			if (ToggleButton) Pressed = !Pressed;
			OnClick?.Invoke(this, new RibbonControl(context), Pressed);
			return false;
		}
	}

	public class ADXRibbonMenu : ADXRibbonContainer
	{
		public ADXRibbonMenu(IContainer container) : base(container) { }
		public bool Dynamic { get; set; }
		public ADXRibbonXControlSize Size { get; set; }
		public ADXRibbonXItemSize ItemSize { get; set; }
		public event ADXRibbonCreateMenu_EventHandler OnCreate;

		// Opening the menu: a dynamic one is built anew by its OnCreate handlers; its toggles show their state.
		internal override bool Click(object context)
		{
			if (Dynamic)
				OnCreate?.Invoke(this, new ADXRibbonCreateMenuEventArgs());
			foreach (var button in Controls.OfType<ADXRibbonButton>())
				button.Show(context);
			return false;
		}
	}

	public class ADXRibbonCommand : ADXRibbonComponent
	{
		public ADXRibbonCommand(IContainer container) : base(container) { }
		public string IdMso { get; set; }
		public event ADXRibbonCommand_EventHandler OnAction;

		// Runs before the built-in command; true when a handler cancelled it.
		internal override bool Click(object context)
		{
			var e = new ADXCancelEventArgs();
			// The pressed argument is always false here, even for a built-in toggle command.
			OnAction?.Invoke(this, new RibbonControl(context), false, e);
			return e.Cancel;
		}
	}
}
