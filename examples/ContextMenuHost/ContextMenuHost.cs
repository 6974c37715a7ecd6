// Plays Explorer for the context-menu extension: takes the extension whose association fits the
// selection (all folders: Directory, else AllFiles), hands it the selected paths, builds its menu,
// prints it and clicks the item named on the command line.
// Usage: ContextMenuHost <item text> <path>...
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SharpShell.Attributes;
using SharpShell.SharpContextMenu;

static class ContextMenuHost {
  [STAThread]
  static int Main(string[] args) {
    if (args.Length < 2) {
      Console.Error.WriteLine("usage: ContextMenuHost <item> <path>...");
      return 2;
    }

    var paths = args.Skip(1).Select(Path.GetFullPath).ToArray();
    var kind = paths.All(Directory.Exists) ? AssociationType.Directory : AssociationType.AllFiles;
    var type = typeof(BRAVAVOContextMenu.Menu).Assembly.GetTypes().First(t =>
      t.GetCustomAttributes(typeof(COMServerAssociationAttribute), false).Cast<COMServerAssociationAttribute>().Any(a => a.AssociationType == kind));
    var extension = (SharpContextMenu) Activator.CreateInstance(type);
    extension.Initialize(paths);

    Console.WriteLine(type.Name + " for " + string.Join(", ", paths));
    var menu = extension.QueryContextMenu();
    var item = menu == null ? null : Show(menu.Items, args[0], "  ");
    if (item == null) {
      Console.Error.WriteLine("no menu item '" + args[0] + "'");
      return 1;
    }

    Console.WriteLine("click: " + item.Text);
    item.PerformClick();
    return 0;
  }

  // Prints the items as Explorer would list them and returns the one with the given text.
  static ToolStripItem Show(ToolStripItemCollection items, string text, string indent) {
    ToolStripItem found = null;
    foreach (ToolStripItem item in items) {
      Console.WriteLine(indent + (item is ToolStripSeparator ? "----" : item.Text));
      if (item.Text == text)
        found = found ?? item;
      if (item is ToolStripMenuItem menuItem)
        found = Show(menuItem.DropDownItems, text, indent + "  ") ?? found;
    }

    return found;
  }
}
