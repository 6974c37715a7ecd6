using System.Runtime.InteropServices;
using System.Windows.Forms;
using BRAVAVOContextMenu.Properties;
using SharpShell.Attributes;
using SharpShell.SharpContextMenu;
using Resource = BRAVAVOContextMenu.Properties.Resource1;

namespace BRAVAVOContextMenu {
  /// <summary>
  /// Shown for folders only, with just two actions. The selected folder paths are passed on
  /// unchanged.
  /// </summary>
  [ComVisible(true)]
  [COMServerAssociation(AssociationType.Directory)]
  public class FolderMenu : SharpContextMenu {
    /// <summary>
    ///   Determines whether this instance can show a shell context menu.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this instance can show the context menu; otherwise, <c>false</c>.
    /// </returns>
    protected override bool CanShowMenu() {
      return true;
    }

    /// <summary>
    ///   Creates the context menu. This can be a single menu item or a tree of them.
    /// </summary>
    /// <returns>
    ///   The context menu for the shell context menu.
    /// </returns>
    protected override ContextMenuStrip CreateMenu() {
      var menu = new ContextMenuStrip();

      var mch = MenuItemsClickHandler.Instance;

      var pgpEncrypt = new ToolStripMenuItem("Sign and Encrypt", Resource.zaltenorE_clear_16x);
      // The lambda reads SelectedItemPaths at click time, so it gets the selection the click was
      // made on.
      pgpEncrypt.Click += (sender, args) => mch.OpenPGPSignEncryptClick(SelectedItemPaths);

      var keyManagementItem = new ToolStripMenuItem("Key Management");
      keyManagementItem.Click += (sender, args) => mch.OpenKeyManagementWindowClick(SelectedItemPaths);

      // The separators set these entries apart from the other shell items.
      menu.Items.Add(new ToolStripSeparator());

      menu.Items.Add(pgpEncrypt);
      menu.Items.Add(keyManagementItem);

      menu.Items.Add(new ToolStripSeparator());

      return menu;
    }
  }
}
