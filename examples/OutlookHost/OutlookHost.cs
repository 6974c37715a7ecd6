// Plays Outlook for the add-in: creates the Outlook stand-in and the real BRAVAVO.AddinModule, runs the
// start-up as Outlook does, then carries out the user actions on the command line, one after another:
//   compose <to,to> <subject> <body> [file,file]
//                                              new mail in an inspector, to each of the comma-separated addresses
//   click <control field>[/<item>]             a click on a ribbon or command-bar control of the module; prints
//                                              a toggle's state or a menu's items
//   answer <button>[+<button>|+=<text>]        the user's answer to the next dialog that opens (see Answer)
//   send                                       sends the mail in the active inspector, prints the windows shown
//                                              (the sent notice) and the sent MIME
//   save-sent <file>                           writes the last sent mail as MIME
//   receive <file.eml>                         new mail into the Inbox
//   open                                       opens the last received mail, prints the window's body
//   press <button>                             clicks a button of a shown window (the status bar's Details)
//   select                                     selects the last received mail in the explorer
//   attachments <index,index>                  selects attachments of the received mail and shows their menu;
//                                              the next click gets the selection as its context
//   reply | replyall | forward                 responds to the last received mail, prints the response
//   inline                                     the next response is started in the explorer's reading pane
//   wait <ms>                                  lets time pass (timers, background work)
//   quit                                       quits Outlook, prints what is left in the stores the add-in opened
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using Application = Microsoft.Office.Interop.Outlook.Application;

static class OutlookHost
{
	static readonly Queue<string> answers = new Queue<string>();
	static readonly HashSet<Form> answering = new HashSet<Form>();

	[STAThread]
	static int Main(string[] args)
	{
		var app = new Application(Environment.GetEnvironmentVariable("OUTLOOK_USER") ?? "Outlook User", Environment.GetEnvironmentVariable("OUTLOOK_ADDRESS") ?? "user@example.org");
		var module = new BRAVAVO.AddinModule();
		var answerer = new Timer { Interval = 300 };
		answerer.Tick += (s, e) => Answer();
		answerer.Start();
		module.Connect(app);
		Console.WriteLine("started");
		MailItem received = null, current = null;
		bool inline = false;
		object menu = null;
		for (int i = 0; i < args.Length; i++)
		{
			Pump(200);
			Console.WriteLine("> " + args[i]);
			switch (args[i])
			{
				case "compose":
					current = (MailItem)app.CreateItem(OlItemType.olMailItem);
					foreach (var to in args[++i].Split(',')) current.Recipients.Add(to);
					current.Subject = args[++i];
					current.Body = args[++i];
					if (i + 1 < args.Length && args[i + 1].Contains(Path.DirectorySeparatorChar))
						foreach (var file in args[++i].Split(','))
							current.Attachments.Add(Path.GetFullPath(file));
					current.Display();
					break;
				case "click":
					var context = menu ?? (object)app.ActiveInspector() ?? app.ActiveExplorer();
					menu = null;
					Console.WriteLine((module.PerformClick(args[++i], context) ? "built-in command cancelled" : "clicked") + Shown(module, args[i]));
					break;
				case "answer":
					answers.Enqueue(args[++i]);
					break;
				case "send":
					((MailItem)app.ActiveInspector().CurrentItem).Send();
					Pump(500);
					PrintForms();
					PrintSent(app, null);
					break;
				case "save-sent":
					PrintSent(app, args[++i]);
					break;
				case "receive":
					received = app.Deliver(Path.GetFullPath(args[++i]));
					Console.WriteLine("received: " + received.Subject);
					break;
				case "open":
					received.Display();
					Pump(500);
					var shown = app.ActiveInspector()?.CurrentItem as MailItem;
					Console.WriteLine(shown == null ? "no window opened" : "subject: " + shown.Subject + Environment.NewLine + shown.Body);
					PrintForms();
					break;
				case "select":
					app.ActiveExplorer().ClearSelection();
					app.ActiveExplorer().AddToSelection(received);
					break;
				case "attachments":
					var attachments = args[++i].Split(',').Select(n => received.Attachments[int.Parse(n)]).ToArray();
					app.ActiveExplorer().SelectAttachments(attachments);
					app.ShowContextMenu(menu = app.ActiveExplorer().AttachmentSelection);
					break;
				case "reply":
				case "replyall":
				case "forward":
					var response = args[i] == "reply" ? received.Reply() : args[i] == "replyall" ? received.ReplyAll() : received.Forward();
					if (inline && response != null)
					{
						app.ActiveExplorer().ShowInlineResponse(response);
						Pump(800);
						response = app.ActiveExplorer().ActiveInlineResponse as MailItem;
					}
					inline = false;
					var window = app.ActiveInspector()?.CurrentItem as MailItem;
					if (response == null) Console.WriteLine("Outlook's response closed");
					response = response ?? (window != null && !window.Sent ? window : null);
					Console.WriteLine(response == null ? "no response" : "response: " + response.Subject + ", to: " + string.Join("; ", Enumerable.Range(1, response.Recipients.Count).Select(n => response.Recipients[n].Address)) + Environment.NewLine + response.Body);
					break;
				case "inline":
					inline = true;
					break;
				case "press":
					var text = args[++i];
					System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Visible).SelectMany(f => Controls(f)).OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();
					Pump(300);
					PrintForms();
					break;
				case "wait":
					Pump(int.Parse(args[++i]));
					break;
				case "quit":
					app.Quit();
					for (int n = 2; n <= app.Session.Stores.Count; n++)
						foreach (var f in Enumerable.Range(1, app.Session.Stores[n].GetRootFolder().Folders.Count).Select(k => app.Session.Stores[n].GetRootFolder().Folders[k]))
							Console.WriteLine("left in " + app.Session.Stores[n].DisplayName + "/" + f.Name + ": " + f.Items.Count + " item(s)");
					break;
				default:
					Console.Error.WriteLine("unknown action " + args[i]);
					return 2;
			}
		}
		Pump(200);
		return 0;
	}

	// What the clicked control shows: a toggle its state, a menu its items.
	static string Shown(BRAVAVO.AddinModule module, string name)
	{
		var path = name.Split('/');
		object control = typeof(BRAVAVO.AddinModule).GetField(path[0], System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(module);
		for (int i = 1; i < path.Length; i++) control = ((ADXRibbonContainer)control).Controls[int.Parse(path[i])];
		var menu = control as ADXRibbonMenu;
		if (menu != null) return string.Concat(menu.Controls.OfType<ADXRibbonButton>().Select(b => Environment.NewLine + "  " + menu.Controls.IndexOf(b) + (b.Pressed ? " [x] " : " [ ] ") + b.Caption));
		var button = control as ADXRibbonButton;
		if (button != null && button.ToggleButton) return " (pressed: " + button.Pressed + ")";
		return control is ADXCommandBarButton ? " (" + ((ADXCommandBarButton)control).State + ")" : "";
	}

	static void Pump(int milliseconds)
	{
		var end = DateTime.Now.AddMilliseconds(milliseconds);
		while (DateTime.Now < end)
		{
			System.Windows.Forms.Application.DoEvents();
			System.Threading.Thread.Sleep(20);
		}
	}

	// The user reads a dialog and answers it with the next answer: parts joined by '+', each a tab, button, check box
	// or radio button to click by its text, or "=text" typed into the empty text and combo boxes. A button still hidden is
	// waited for, and so is a dialog without a close box (a progress) whose buttons the answer does not name.
	// With no answer left, or no button clicked, the dialog is closed.
	static void Answer()
	{
		var form = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
		if (form == null || answering.Contains(form)) return;
		var parts = (answers.Count > 0 ? answers.Peek() : "").Split('+');
		var buttons = Controls(form).OfType<ButtonBase>().ToList();
		if (parts.Any(p => buttons.Any(b => !b.Visible && b.Parent.Visible && b.Text.Replace("&", "") == p))) return;
		if (!form.ControlBox && !parts.Any(p => buttons.Any(b => b.Text.Replace("&", "") == p))) return;
		if (answers.Count > 0) answers.Dequeue();
		Console.WriteLine("dialog: " + form.Text + " | " + string.Join(" | ", Texts(form).Where(t => t.Length > 0)));
		answering.Add(form);
		// Clicked outside the timer's tick, so that a dialog the click opens gets its own answer.
		form.BeginInvoke((System.Action)(() =>
		{
			bool clicked = false;
			foreach (var part in parts)
			{
				if (part.StartsWith("="))
					foreach (var box in Controls(form).Where(t => (t is TextBox || t is ComboBox) && t.Visible && t.Enabled && t.Text.Length == 0)) box.Text = part.Substring(1);
				var page = Controls(form).OfType<TabPage>().FirstOrDefault(t => t.Text == part);
				if (page != null) ((TabControl)page.Parent).SelectedTab = page;
				var button = buttons.FirstOrDefault(b => b.Text.Replace("&", "") == part);
				if (button is CheckBox) ((CheckBox)button).Checked = !((CheckBox)button).Checked;
				else if (button is RadioButton) ((RadioButton)button).Checked = true;
				else if (button is Button) { ((Button)button).PerformClick(); clicked = true; }
			}
			if (!clicked) form.Close();
			answering.Remove(form);
			Console.WriteLine("answered: " + (clicked ? string.Join("+", parts) : "(closed)"));
		}));
	}


	static IEnumerable<Control> Controls(Control parent)
	{
		foreach (Control child in parent.Controls)
		{
			yield return child;
			foreach (var grandChild in Controls(child)) yield return grandChild;
		}
	}

	// The open tab, then the texts; Mono's message box draws its text itself, so it is read from the form's field.
	static IEnumerable<string> Texts(Form form)
	{
		var message = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(form) as string;
		return Controls(form).OfType<TabControl>().Select(t => "[" + t.SelectedTab?.Text + "]").Concat(new[] { (message ?? "").Trim() })
			.Concat(Controls(form).Where(c => c is Label || c is TextBox).Select(c => c.Text.Trim()));
	}

	static void PrintForms()
	{
		foreach (Form form in System.Windows.Forms.Application.OpenForms)
			if (form.Visible)
				Console.WriteLine("window: " + form.GetType().Name + " | " + string.Join(" | ", Texts(form).Where(t => t.Length > 0)));
	}

	static void PrintSent(Application app, string file)
	{
		var sent = app.Session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail).Items;
		if (sent.Count == 0) { Console.WriteLine("nothing sent"); return; }
		var path = file ?? Path.GetTempFileName();
		((MailItem)sent[sent.Count]).SaveAs(path, OlSaveAsType.olMSG);
		if (file == null) { Console.WriteLine(File.ReadAllText(path)); File.Delete(path); }
		else Console.WriteLine("sent mail written to " + file);
	}
}
