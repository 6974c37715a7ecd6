// Plays Outlook for the add-in: creates the Outlook stand-in and the real BRAVAVO.AddinModule, runs the
// start-up as Outlook does, then carries out the user actions on the command line, one after another:
//   compose <to> <subject> <body> [file,file]  new mail in an inspector
//   click <control field>[/<item>]             a click on a ribbon or command-bar control of the module
//   answer <button>                            the user's answer to the next dialog that opens
//   send                                       sends the mail in the active inspector, prints the sent MIME
//   save-sent <file>                           writes the last sent mail as MIME
//   receive <file.eml>                         new mail into the Inbox
//   open                                       opens the last received mail, prints its body
//   select                                     selects the last received mail in the explorer
//   attachments <index,index>                  selects attachments of the open mail and shows their menu
//   reply | replyall | forward                 responds to the last received mail, prints the response
//   wait <ms>                                  lets time pass (timers, background work)
//   quit                                       quits Outlook
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Application = Microsoft.Office.Interop.Outlook.Application;

static class OutlookHost
{
	static readonly Queue<string> answers = new Queue<string>();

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
		for (int i = 0; i < args.Length; i++)
		{
			Pump(200);
			Console.WriteLine("> " + args[i]);
			switch (args[i])
			{
				case "compose":
					current = (MailItem)app.CreateItem(OlItemType.olMailItem);
					current.Recipients.Add(args[++i]);
					current.Subject = args[++i];
					current.Body = args[++i];
					if (i + 1 < args.Length && args[i + 1].Contains(Path.DirectorySeparatorChar))
						foreach (var file in args[++i].Split(','))
							current.Attachments.Add(Path.GetFullPath(file));
					current.Display();
					break;
				case "click":
					var context = (object)app.ActiveInspector() ?? app.ActiveExplorer();
					Console.WriteLine(module.PerformClick(args[++i], context) ? "built-in command cancelled" : "clicked");
					break;
				case "answer":
					answers.Enqueue(args[++i]);
					break;
				case "send":
					((MailItem)app.ActiveInspector().CurrentItem).Send();
					Pump(500);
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
					var shown = (MailItem)(app.ActiveInspector()?.CurrentItem ?? received);
					Console.WriteLine("subject: " + shown.Subject + Environment.NewLine + shown.Body);
					PrintForms();
					break;
				case "select":
					app.ActiveExplorer().ClearSelection();
					app.ActiveExplorer().AddToSelection(received);
					break;
				case "attachments":
					var attachments = args[++i].Split(',').Select(n => received.Attachments[int.Parse(n)]).ToArray();
					app.ActiveExplorer().SelectAttachments(attachments);
					app.ShowContextMenu(app.ActiveExplorer().AttachmentSelection);
					break;
				case "reply":
				case "replyall":
				case "forward":
					var response = args[i] == "reply" ? received.Reply() : args[i] == "replyall" ? received.ReplyAll() : received.Forward();
					Console.WriteLine(response == null ? "response cancelled" : "response: " + response.Subject + Environment.NewLine + response.Body);
					break;
				case "wait":
					Pump(int.Parse(args[++i]));
					break;
				case "quit":
					app.Quit();
					break;
				default:
					Console.Error.WriteLine("unknown action " + args[i]);
					return 2;
			}
		}
		Pump(200);
		return 0;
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

	// The user reads a dialog and clicks the button named by the next answer (or closes it when none is left).
	static void Answer()
	{
		var form = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
		if (form == null) return;
		Console.WriteLine("dialog: " + form.Text + " | " + string.Join(" | ", Texts(form).Where(t => t.Length > 0)));
		var answer = answers.Count > 0 ? answers.Dequeue() : null;
		var button = Controls(form).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == answer);
		if (button != null) button.PerformClick();
		else form.Close();
		Console.WriteLine("answered: " + (button != null ? answer : "(closed)"));
	}

	static IEnumerable<Control> Controls(Control parent)
	{
		foreach (Control child in parent.Controls)
		{
			yield return child;
			foreach (var grandChild in Controls(child)) yield return grandChild;
		}
	}

	static IEnumerable<string> Texts(Form form)
	{
		return Controls(form).Where(c => c is Label || c is TextBox).Select(c => c.Text.Trim());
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
