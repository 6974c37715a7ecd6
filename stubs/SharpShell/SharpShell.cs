// Stand-in for SharpShell, the library that serves a .NET class to Explorer as a shell context-menu
// extension. The shell's side (IShellExtInit.Initialize with the selection, then
// IContextMenu.QueryContextMenu) is reduced to two plain calls that a host makes: Initialize and
// QueryContextMenu. The association attribute tells the host which selections a menu is for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SharpShell.Attributes {
  public enum AssociationType { AllFiles, Directory }

  [AttributeUsage(AttributeTargets.Class)]
  public class COMServerAssociationAttribute : Attribute {
    public COMServerAssociationAttribute(AssociationType associationType) => AssociationType = associationType;

    public AssociationType AssociationType { get; }
  }
}

namespace SharpShell.SharpContextMenu {
  public abstract class SharpContextMenu {
    public IEnumerable<string> SelectedItemPaths { get; private set; } = new string[0];

    protected abstract bool CanShowMenu();

    protected abstract ContextMenuStrip CreateMenu();

    public void Initialize(IEnumerable<string> selectedItemPaths) => SelectedItemPaths = selectedItemPaths.ToArray();

    // The menu the shell merges into its own, or null when the extension shows none.
    public ContextMenuStrip QueryContextMenu() => CanShowMenu() ? CreateMenu() : null;
  }
}
