/*
 * Shows the User IDs of the public key in the inherited KeyRings and lets the user add or remove
 * one. The list is filled when the form is shown and refilled after each successful change. Adding
 * goes through the base form's AddUserIdToKey. Removing calls KeysUtility, saves both rings and
 * replaces KeyRings. Either change sets UserIdsChanged so the caller can tell the key was altered.
 */
using System;
using log4net;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using BRAVAVO.Logic;
using BRAVAVO.Logic.PGP;

namespace BRAVAVO.GUI
{
    /// <summary>
    /// Dialog for managing the User IDs on a user's OpenPGP key.
    /// </summary>
    public class ManageUserIDs : ManageUserIDsBaseForm
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ManageUserIDs));

        Button _addUidButton;
        Button _removeUidButton;
        IContainer _components;
        ListBox _uidListBox;
        Button _cancelButton;

        /// <summary>
        /// Create a new ManageUserIDs dialog.
        /// </summary>
        public ManageUserIDs() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// handles the Shown event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnShown(EventArgs e)
        {
            // KeyRings is still null after construction, so the list is filled only after the
            // caller has set it and the form is shown.
            PopulateListBox();
            base.OnShown(e);
        }

        /// <summary>
        /// Enumerates the user IDs in the user's key and populates the list box.
        /// </summary>
        private void PopulateListBox()
        {
            IEnumerator iDs = this.KeyRings.PgpPublicKeyRing.GetPublicKey().GetUserIds().GetEnumerator();
            List<string> iDsList = new List<string>();
            while (iDs.MoveNext())
            {
                iDsList.Add(iDs.Current.ToString());
            }
            // Assigning a new list as DataSource rebinds the box and replaces the old entries; a
            // key with no User IDs leaves the box empty.
            _uidListBox.DataSource = iDsList;
        }

        /// <summary>
        /// Handles the Add User Id click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddClickEventHandler(object sender, EventArgs e)
        {
            // AddUserIdToKey returns false on cancel or failure, which leaves the flag and the
            // list unchanged.
            if (AddUserIdToKey())
            {
                UserIdsChanged = true;
                PopulateListBox();
            }
        }

        /// <summary>
        /// Handles the Remove User Id click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveUserIdStripMenuItemClickEventHandler(object sender, EventArgs e)
        {
            if (_uidListBox.SelectedItem == null)
                return;
            // The displayed text of the selected item is passed on as the User ID to remove.
            string uid = _uidListBox.SelectedItem.ToString();
            if (MessageBox.Show(this, String.Format(BRAVAVO.Resources.Strings.UIDsForm_DeleteMessage, uid), 
                BRAVAVO.Resources.Strings.UIDsForm_DeleteTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                KeyRings keyRings = KeysUtility.RemoveUserIdFromToKey(uid, this.KeyRings);
                // "X16" formats the key ID as 16 uppercase hex digits padded with zeros, so 0x1A2B
                // becomes "0000000000001A2B".
                KeysUtility.SaveKeyRing(keyRings.PgpSecretKeyRing, keyRings.PgpSecretKeyRing.GetSecretKey().KeyId.ToString("X16"), null);
                KeysUtility.SaveKeyRing(keyRings.PgpPublicKeyRing, keyRings.PgpPublicKeyRing.GetPublicKey().KeyId.ToString("X16"), null);
                // KeyRings is replaced only after both saves return, so a save that throws leaves
                // the dialog on the old rings.
                KeyRings = keyRings;
                UserIdsChanged = true;
                PopulateListBox();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (_components != null))
                _components.Dispose();

            // The base Form disposes the child controls added in InitializeComponent.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialize the components of the form.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ManageUserIDs));

            this._uidListBox = new System.Windows.Forms.ListBox();
            this._addUidButton = new System.Windows.Forms.Button();
            this._removeUidButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();

            resources.ApplyResources(this._uidListBox, "_uidListBox");
            this._uidListBox.FormattingEnabled = true;
            this._uidListBox.Name = "_uidListBox";

            resources.ApplyResources(this._addUidButton, "_addUidButton");
            this._addUidButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._addUidButton.Name = "_addUidButton";
            this._addUidButton.UseVisualStyleBackColor = true;
            this._addUidButton.Click += new System.EventHandler(this.AddClickEventHandler);

            resources.ApplyResources(this._removeUidButton, "_removeUidButton");
            this._removeUidButton.Name = "_removeUidButton";
            this._removeUidButton.UseVisualStyleBackColor = true;
            this._removeUidButton.Click += new System.EventHandler(this.RemoveUserIdStripMenuItemClickEventHandler);

            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.UseVisualStyleBackColor = true;
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;

            this.AcceptButton = this._addUidButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._removeUidButton);
            this.Controls.Add(this._addUidButton);
            this.Controls.Add(this._uidListBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManageUserIDsForm";
            this.ResumeLayout(false);
        }
    }
}
