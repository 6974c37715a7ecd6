using BRAVAVO.Logic.PGP;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Localization;

namespace BRAVAVO.GUI
{
  /// <summary>
  /// Shows the details of a pgp key
  /// </summary>
  /// <seealso cref="BRAVAVO.GUI.ManageUserIDsBaseForm" />
  public partial class KeyEntryDetailsDialog : ManageUserIDsBaseForm
  {
    private static readonly ILog _log = LogManager.GetLogger(typeof(KeyEntryDetailsDialog));


    /// <summary>
    /// Initializes a new instance of the <see cref="KeyEntryDetailsDialog "/> class.
    /// </summary>
    public KeyEntryDetailsDialog()
    {
      InitializeComponent();
    }


    /// <summary>
    /// Raises the <see cref="E:System.Windows.Forms.Form.Shown" /> event. Shows the dialog.
    /// </summary>
    /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
    protected override void OnShown(EventArgs e)
    {
      // Fills the general tab first, then the subkey grid, then the user id list; the grid and
      // list both read from KeyRings.PgpPublicKeyRing.
      UI();

      Subkeys();
      UpdateUserIdsForm();
      // Adding and removing user ids needs the secret key ring, so both buttons are hidden for
      // public-only keys.
      btRemoveUser.Visible = KeyRings.PgpSecretKeyRing != null;
      btAddUser.Visible = KeyRings.PgpSecretKeyRing != null;
      base.OnShown(e);
    }

    /// <summary>
    /// Updates the user ids form.
    /// </summary>
    private void UpdateUserIdsForm()
    {
      // Only the user ids of the master key are listed; ToString turns each id into a plain string
      // for the list box.
      var userIdEnumeraor = KeyRings.PgpPublicKeyRing.GetPublicKey().GetUserIds().GetEnumerator();
      List<string> userIds = new List<string>();
      while (userIdEnumeraor.MoveNext())
      {
        userIds.Add(userIdEnumeraor.Current.ToString());
      }
      // Setting a new DataSource replaces the list box contents, so calling this again after a
      // change reloads every id.
      lbUserIds.DataSource = userIds;
    }

    /// <summary> Updates the UI. </summary>
    private void UI()
    {
      idTextBox.Text = string.Format(LocRm.GetString("HexBytes"), KeyManagementEntry.KeyId, KeyManagementEntry.KeyId4b);
      tbFingerprint.Text = KeyManagementEntry.Fingerprint;
      tbKeyTyp.Text = KeyManagementEntry.Type;
      tbUserId.Text = KeyManagementEntry.UserId;
      creationDateTextBox.Text = string.Format(LocRm.GetString("DateRange"), KeyManagementEntry.CreationDateLocal, KeyManagementEntry.ExpirationDateTimeLocal);
    }

    /// <summary>
    /// Fills the subkey list and the combined key usages.
    /// </summary>
    private void Subkeys()
    {
      // A HashSet keeps each usage once, even when several subkeys share it.
      HashSet<string> usage = new HashSet<string>();
      List<SubkeyEntry> subKeys = new List<SubkeyEntry>();
      foreach (var key in KeyRings.PgpPublicKeyRing.GetPublicKeys())
      {
        SubkeyEntry subkey = new SubkeyEntry(key as Org.BouncyCastle.Bcpg.OpenPgp.PgpPublicKey);
        subKeys.Add(subkey);
        if (subkey.MasterKey)
        {
          usage.Add(LocRm.GetString("KeyUsageSignature"));
        }

        if (subkey.Encryption)
        {
          usage.Add(LocRm.GetString("KeyUsageEncryption"));
        }

        // Certification is added for every key in the ring, so it appears whenever the ring has at
        // least one key.
        usage.Add(LocRm.GetString("KeyUsageCertification"));
      }

      // Columns are bound by DataPropertyName in the designer; without this the grid would add a
      // column for every SubkeyEntry property.
      dgSubKeys.AutoGenerateColumns = false;
      dgSubKeys.DataSource = subKeys;
      algorithmTextBox.Text = string.Join(LocRm.GetString("KeyUsageKeySeperator"), usage);
    }

    /// <summary>
    /// Handles the click on the add user id button.
    /// </summary>
    private void AddUserClickHandler(object sender, EventArgs e)
    {
      if (AddUserIdToKey())
      {
        UserIdsChanged = true;
        UpdateUserIdsForm();
      }
    }

    /// <summary>
    /// Handles the click on the remove user id button.
    /// </summary>
    private void RemoveUserIDClick(object sender, EventArgs e)
    {
      var userid = lbUserIds.SelectedItem;
      if (userid == null)
      {
        return;
      }

      if (MessageBox.Show(this, string.Format(LocRm.GetString("DoYouWantToRemoveTheFollowingUserIDFromTheKeyPair"), userid), LocRm.GetString("Confirmation"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
      {
        // The returned rings replace KeyRings only after both are saved, so a failed save leaves
        // the dialog on the previous keys.
        KeyRings oldKeys = KeysUtility.RemoveUserIdFromToKey(userid.ToString(), KeyRings);

        // Each ring is saved under its master key id in hex, secret ring before public ring.
        KeysUtility.SaveKeyRing(oldKeys.PgpSecretKeyRing, oldKeys.PgpSecretKeyRing.GetSecretKey().KeyId.ToString("X16"), null);
        KeysUtility.SaveKeyRing(oldKeys.PgpPublicKeyRing, oldKeys.PgpPublicKeyRing.GetPublicKey().KeyId.ToString("X16"), null);

        KeyRings = oldKeys;


        UserIdsChanged = true;
        UpdateUserIdsForm();
      }
    }

  }
}
