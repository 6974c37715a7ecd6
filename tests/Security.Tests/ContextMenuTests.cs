using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BRAVAVOContextMenu;
using Microsoft.Win32;
using SharpShell.SharpContextMenu;
using Xunit;

namespace Security.Tests
{
	// Explorer's part: the menu is handed the selection, built, and an item clicked.
	[Collection("DesktopService")]
	public class ContextMenuTests
	{
		static IEnumerable<ToolStripItem> Items(ToolStripItemCollection items) =>
			items.Cast<ToolStripItem>().Where(i => !(i is ToolStripSeparator)).SelectMany(i => new[] { i }.Concat(Items(((ToolStripMenuItem)i).DropDownItems)));

		static IEnumerable<ToolStripItem> Menu(SharpContextMenu menu, params string[] paths)
		{
			menu.Initialize(paths);
			return Items(menu.QueryContextMenu().Items);
		}

		static void Click(string item, params string[] paths) => Menu(new BRAVAVOContextMenu.Menu(), paths).First(i => i.Text == item).PerformClick();

		[Fact]
		public void MenuOffersItsItemsForFilesAndForFolders()
		{
			string folder = TestKeys.TempFolder();
			Assert.Subset(new HashSet<string>(Menu(new BRAVAVOContextMenu.Menu(), Path.Combine(folder, "a.txt")).Select(i => i.Text)),
				new HashSet<string> { "Sign and Encrypt", "Sign", "Encrypt", "Decrypt and verify", "Verify", "Import Keys", "Key Management" });
			Assert.Equal(new[] { "Sign and Encrypt", "Key Management" }, Menu(new FolderMenu(), folder).Select(i => i.Text));
		}

		[Fact]
		public void ClickReachesTheRunningAppWithTheSelectedPaths()
		{
			DesktopApp.Start();
			var rings = new[] { TestKeys.MakePublicRing("menu1@example.org"), TestKeys.MakePublicRing("menu2@example.org") };
			Click("Import Keys", rings.Select(DesktopApp.KeyFile).ToArray());
			Assert.True(DesktopApp.WaitFor(() => rings.All(DesktopApp.Imported)));
		}

		[Fact]
		public void WithNoServiceTheClickStartsTheExeWithTheOperationAndPaths()
		{
			// A stand-in EOPGPWin.exe that records its arguments, found through the installer's registry value.
			string folder = TestKeys.TempFolder(), exe = Path.Combine(folder, "EOPGPWin.exe");
			File.WriteAllText(exe, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"" + exe + ".tmp\" && mv \"" + exe + ".tmp\" \"" + exe + ".args\"\n");
			Process.Start("chmod", "+x \"" + exe + "\"").WaitForExit();
			Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Zaltenor, LLC\Zaltenor OpenPGP", "Path", folder);
			// The service is left off for both clicks: Mono can't always open its port again at once.
			DesktopApp.WithoutService(() =>
			{
				Click("Sign", "/x/a, b.txt", "/x/c.txt");
				Assert.True(DesktopApp.WaitFor(() => File.Exists(exe + ".args")));
				Assert.Equal(new[] { "Sign", "/x/a, b.txt", "/x/c.txt" }, File.ReadAllLines(exe + ".args"));

				// With no install location in the registry the exe is started by its name (here from the current folder).
				Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Zaltenor, LLC");
				File.Delete(exe + ".args");
				string current = Environment.CurrentDirectory;
				Environment.CurrentDirectory = folder;
				try { Click("Verify", "/x/c.txt"); }
				finally { Environment.CurrentDirectory = current; }
				Assert.True(DesktopApp.WaitFor(() => File.Exists(exe + ".args")));
				Assert.Equal(new[] { "Verify", "/x/c.txt" }, File.ReadAllLines(exe + ".args"));
			});
		}
	}
}
