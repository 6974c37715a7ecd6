// Stands in for Add-in Express's Outlook forms: when an inspector of a mail in read mode is shown, each
// ADXOlFormsCollectionItem makes a form of its class for it (disposed when the inspector closes);
// GetForm finds it. The form shows itself when its Visible is set.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using AddinExpress.MSO;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AddinExpress.OL
{
	public enum ADXOlInspectorItemTypes { olMail }
	public enum ADXOlInspectorLayout { TopSubpane }
	public enum ADXOlInspectorMode { Read }

	public class ADXOlForm : Form
	{
	}

	public class ADXOlFormsManager : Component
	{
		ADXAddinModule owner;

		public ADXOlFormsManager(IContainer container) { container?.Add(this); }
		public List<ADXOlFormsCollectionItem> Items { get; } = new List<ADXOlFormsCollectionItem>();
		public void SetOwner(ADXAddinModule module) { owner = module; }

		internal void Connect(Outlook._Application app)
		{
			((Outlook.InspectorsEvents_Event)app.Inspectors).NewInspector += inspector =>
			{
				var events = (Outlook.InspectorEvents_10_Event)inspector;
				events.Activate += () => Items.ForEach(i => i.Show(inspector, owner));
				events.Close += () => Items.ForEach(i => i.Close(inspector));
			};
		}
	}

	public class ADXOlFormsCollectionItem : Component
	{
		readonly Dictionary<object, ADXOlForm> forms = new Dictionary<object, ADXOlForm>();

		public ADXOlFormsCollectionItem(IContainer container) { container?.Add(this); }
		public string FormClassName { get; set; }
		public ADXOlInspectorItemTypes InspectorItemTypes { get; set; }
		public ADXOlInspectorLayout InspectorLayout { get; set; }
		public ADXOlInspectorMode InspectorMode { get; set; }

		// Mail items in read mode (sent or received) are the only kind the callers ask for.
		internal void Show(Outlook._Inspector inspector, ADXAddinModule owner)
		{
			var mail = inspector.CurrentItem as Outlook._MailItem;
			if (mail != null && mail.Sent && !forms.ContainsKey(inspector))
				forms[inspector] = (ADXOlForm)Activator.CreateInstance(owner.GetType().Assembly.GetType(FormClassName, true));
		}

		internal void Close(object inspector)
		{
			ADXOlForm form;
			if (forms.TryGetValue(inspector, out form))
			{
				forms.Remove(inspector);
				form.Dispose();
			}
		}

		public ADXOlForm GetForm(object inspector)
		{
			ADXOlForm form;
			return inspector != null && forms.TryGetValue(inspector, out form) ? form : null;
		}
	}
}
