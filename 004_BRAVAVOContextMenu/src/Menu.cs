using System.Runtime.InteropServices;
using System.Windows.Forms;
using BRAVAVOContextMenu.Properties;
using SharpShell.Attributes;
using SharpShell.SharpContextMenu;
using Resource = BRAVAVOContextMenu.Properties.Resource1;

namespace BRAVAVOContextMenu {
  /// <summary>
  /// Shown for every file whatever its type, since CanShowMenu always returns true. Decrypt, Verify
  /// and Import Keys are offered even for files that hold no OpenPGP data.
  /// </summary>
  [ComVisible(true)]
  [COMServerAssociation(AssociationType.AllFiles)]
  public class Menu : SharpContextMenu {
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
      var mainMenu = new ContextMenuStrip();

      var pgpMenuItem = new ToolStripMenuItem {
        Text = "OpenPGP",
        Image = Resource.zaltenorE_clear_16x
      };

      var mch = MenuItemsClickHandler.Instance;

      var pgpEncrypt = new ToolStripMenuItem("Sign and Encrypt");
      // Like every handler here, this reads SelectedItemPaths when clicked, not when the menu is
      // built.
      pgpEncrypt.Click += (sender, args) => mch.OpenPGPSignEncryptClick(SelectedItemPaths);

      var pgpSign = new ToolStripMenuItem("Sign");
      pgpSign.Click += (sender, args) => mch.OpenPGPSignClick(SelectedItemPaths);

      var pgpEncryptOnly = new ToolStripMenuItem("Encrypt");
      pgpEncryptOnly.Click += (sender, args) => mch.OpenPGPEncryptClick(SelectedItemPaths);

      var pgpDecrypt = new ToolStripMenuItem("Decrypt and verify");
      pgpDecrypt.Click += (sender, e) => mch.DecryptClick(SelectedItemPaths);

      var pgpVerify = new ToolStripMenuItem("Verify");
      pgpVerify.Click += (sender, e) => mch.VerifyClick(SelectedItemPaths);

      var importKeysItem = new ToolStripMenuItem("Import Keys");
      importKeysItem.Click += (sender, args) => mch.ImportKeysClick(SelectedItemPaths);

      var keyManagementItem = new ToolStripMenuItem("Key Management");
      keyManagementItem.Click += (sender, args) => mch.OpenKeyManagementWindowClick(SelectedItemPaths);

      pgpMenuItem.DropDownItems.Clear();
      pgpMenuItem.DropDownItems.Add(pgpEncrypt);
      pgpMenuItem.DropDownItems.Add(pgpSign);
      pgpMenuItem.DropDownItems.Add(pgpEncryptOnly);
      // The separator splits the operations that produce signed or encrypted output from those
      // that read existing OpenPGP data or keys.
      pgpMenuItem.DropDownItems.Add(new ToolStripSeparator());
      pgpMenuItem.DropDownItems.Add(pgpDecrypt);
      pgpMenuItem.DropDownItems.Add(pgpVerify);
      pgpMenuItem.DropDownItems.Add(importKeysItem);
      pgpMenuItem.DropDownItems.Add(keyManagementItem);

      mainMenu.Items.Add(new ToolStripSeparator());
      mainMenu.Items.Add(pgpMenuItem);
      // Items of their own: an item added here would leave the submenu.
      mainMenu.Items.Add(new ToolStripMenuItem(pgpEncrypt.Text, null, (sender, args) => pgpEncrypt.PerformClick()));
      mainMenu.Items.Add(new ToolStripMenuItem(keyManagementItem.Text, null, (sender, args) => keyManagementItem.PerformClick()));
      mainMenu.Items.Add(new ToolStripSeparator());

      return mainMenu;
    }
  }
}
