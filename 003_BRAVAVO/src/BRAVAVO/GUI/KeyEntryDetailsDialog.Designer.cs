namespace BRAVAVO.GUI
{
  partial class KeyEntryDetailsDialog
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(KeyEntryDetailsDialog));
      this.tabControl1 = new System.Windows.Forms.TabControl();
      this.tabPageGeneral = new System.Windows.Forms.TabPage();
      this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
      this.creationDateLabel = new System.Windows.Forms.Label();
      this.algorithmLabel = new System.Windows.Forms.Label();
      this.idTextBox = new System.Windows.Forms.TextBox();
      this.label4 = new System.Windows.Forms.Label();
      this.tbUserId = new System.Windows.Forms.TextBox();
      this.label5 = new System.Windows.Forms.Label();
      this.tbFingerprint = new System.Windows.Forms.TextBox();
      this.label6 = new System.Windows.Forms.Label();
      this.tbKeyTyp = new System.Windows.Forms.TextBox();
      this.label3 = new System.Windows.Forms.Label();
      this.algorithmTextBox = new System.Windows.Forms.TextBox();
      this.creationDateTextBox = new System.Windows.Forms.TextBox();
      this.tabPageKeyUserIds = new System.Windows.Forms.TabPage();
      this.btRemoveUser = new System.Windows.Forms.Button();
      this.btAddUser = new System.Windows.Forms.Button();
      this.lbUserIds = new System.Windows.Forms.ListBox();
      this.tabPageSubKeys = new System.Windows.Forms.TabPage();
      this.dgSubKeys = new System.Windows.Forms.DataGridView();
      this.Bits = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.Algorythm = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.KeyID = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.CreationTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.ExpirationTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.MasterKey = new System.Windows.Forms.DataGridViewCheckBoxColumn();
      this.Usage = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.tabControl1.SuspendLayout();
      this.tabPageGeneral.SuspendLayout();
      this.tableLayoutPanel.SuspendLayout();
      this.tabPageKeyUserIds.SuspendLayout();
      this.tabPageSubKeys.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dgSubKeys)).BeginInit();
      this.SuspendLayout();
      // 
      // tabControl1
      // 
      this.tabControl1.Controls.Add(this.tabPageGeneral);
      this.tabControl1.Controls.Add(this.tabPageKeyUserIds);
      this.tabControl1.Controls.Add(this.tabPageSubKeys);
      resources.ApplyResources(this.tabControl1, "tabControl1");
      this.tabControl1.Name = "tabControl1";
      this.tabControl1.SelectedIndex = 0;
      // 
      // tabPageGeneral
      // 
      this.tabPageGeneral.Controls.Add(this.tableLayoutPanel);
      resources.ApplyResources(this.tabPageGeneral, "tabPageGeneral");
      this.tabPageGeneral.Name = "tabPageGeneral";
      this.tabPageGeneral.UseVisualStyleBackColor = true;
      // 
      // tableLayoutPanel
      // 
      resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
      this.tableLayoutPanel.Controls.Add(this.creationDateLabel, 0, 4);
      this.tableLayoutPanel.Controls.Add(this.algorithmLabel, 0, 3);
      this.tableLayoutPanel.Controls.Add(this.idTextBox, 1, 0);
      this.tableLayoutPanel.Controls.Add(this.label4, 0, 0);
      this.tableLayoutPanel.Controls.Add(this.tbUserId, 1, 2);
      this.tableLayoutPanel.Controls.Add(this.label5, 0, 2);
      this.tableLayoutPanel.Controls.Add(this.tbFingerprint, 1, 1);
      this.tableLayoutPanel.Controls.Add(this.label6, 0, 1);
      this.tableLayoutPanel.Controls.Add(this.tbKeyTyp, 1, 5);
      this.tableLayoutPanel.Controls.Add(this.label3, 0, 5);
      this.tableLayoutPanel.Controls.Add(this.algorithmTextBox, 1, 4);
      this.tableLayoutPanel.Controls.Add(this.creationDateTextBox, 1, 3);
      this.tableLayoutPanel.Name = "tableLayoutPanel";
      // 
      // creationDateLabel
      // 
      resources.ApplyResources(this.creationDateLabel, "creationDateLabel");
      this.creationDateLabel.Name = "creationDateLabel";
      // 
      // algorithmLabel
      // 
      resources.ApplyResources(this.algorithmLabel, "algorithmLabel");
      this.algorithmLabel.Name = "algorithmLabel";
      // 
      // idTextBox
      // 
      resources.ApplyResources(this.idTextBox, "idTextBox");
      this.idTextBox.Name = "idTextBox";
      this.idTextBox.ReadOnly = true;
      // 
      // label4
      // 
      resources.ApplyResources(this.label4, "label4");
      this.label4.Name = "label4";
      // 
      // tbUserId
      // 
      resources.ApplyResources(this.tbUserId, "tbUserId");
      this.tbUserId.Name = "tbUserId";
      this.tbUserId.ReadOnly = true;
      // 
      // label5
      // 
      resources.ApplyResources(this.label5, "label5");
      this.label5.Name = "label5";
      // 
      // tbFingerprint
      // 
      resources.ApplyResources(this.tbFingerprint, "tbFingerprint");
      this.tbFingerprint.Name = "tbFingerprint";
      this.tbFingerprint.ReadOnly = true;
      // 
      // label6
      // 
      resources.ApplyResources(this.label6, "label6");
      this.label6.Name = "label6";
      // 
      // tbKeyTyp
      // 
      resources.ApplyResources(this.tbKeyTyp, "tbKeyTyp");
      this.tbKeyTyp.Name = "tbKeyTyp";
      this.tbKeyTyp.ReadOnly = true;
      // 
      // label3
      // 
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // algorithmTextBox
      // 
      resources.ApplyResources(this.algorithmTextBox, "algorithmTextBox");
      this.algorithmTextBox.Name = "algorithmTextBox";
      this.algorithmTextBox.ReadOnly = true;
      // 
      // creationDateTextBox
      // 
      resources.ApplyResources(this.creationDateTextBox, "creationDateTextBox");
      this.creationDateTextBox.Name = "creationDateTextBox";
      this.creationDateTextBox.ReadOnly = true;
      // 
      // tabPageKeyUserIds
      // 
      this.tabPageKeyUserIds.Controls.Add(this.btRemoveUser);
      this.tabPageKeyUserIds.Controls.Add(this.btAddUser);
      this.tabPageKeyUserIds.Controls.Add(this.lbUserIds);
      resources.ApplyResources(this.tabPageKeyUserIds, "tabPageKeyUserIds");
      this.tabPageKeyUserIds.Name = "tabPageKeyUserIds";
      this.tabPageKeyUserIds.UseVisualStyleBackColor = true;
      // 
      // btRemoveUser
      // 
      resources.ApplyResources(this.btRemoveUser, "btRemoveUser");
      this.btRemoveUser.Name = "btRemoveUser";
      this.btRemoveUser.UseVisualStyleBackColor = true;
      this.btRemoveUser.Click += new System.EventHandler(this.RemoveUserIDClick);
      // 
      // btAddUser
      // 
      resources.ApplyResources(this.btAddUser, "btAddUser");
      this.btAddUser.Name = "btAddUser";
      this.btAddUser.UseVisualStyleBackColor = true;
      this.btAddUser.Click += new System.EventHandler(this.AddUserClickHandler);
      // 
      // lbUserIds
      // 
      resources.ApplyResources(this.lbUserIds, "lbUserIds");
      this.lbUserIds.FormattingEnabled = true;
      this.lbUserIds.Name = "lbUserIds";
      // 
      // tabPageSubKeys
      // 
      this.tabPageSubKeys.Controls.Add(this.dgSubKeys);
      resources.ApplyResources(this.tabPageSubKeys, "tabPageSubKeys");
      this.tabPageSubKeys.Name = "tabPageSubKeys";
      this.tabPageSubKeys.UseVisualStyleBackColor = true;
      // 
      // dgSubKeys
      // 
      this.dgSubKeys.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.dgSubKeys.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Bits,
            this.Algorythm,
            this.KeyID,
            this.CreationTime,
            this.ExpirationTime,
            this.MasterKey,
            this.Usage});
      resources.ApplyResources(this.dgSubKeys, "dgSubKeys");
      this.dgSubKeys.Name = "dgSubKeys";
      // 
      // Bits
      // 
      this.Bits.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.Bits.DataPropertyName = "BitStrength";
      this.Bits.FillWeight = 25F;
      resources.ApplyResources(this.Bits, "Bits");
      this.Bits.Name = "Bits";
      this.Bits.ReadOnly = true;
      // 
      // Algorythm
      // 
      this.Algorythm.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.Algorythm.DataPropertyName = "Algorythm";
      this.Algorythm.FillWeight = 10F;
      resources.ApplyResources(this.Algorythm, "Algorythm");
      this.Algorythm.Name = "Algorythm";
      this.Algorythm.ReadOnly = true;
      // 
      // KeyID
      // 
      this.KeyID.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.KeyID.DataPropertyName = "KeyID";
      this.KeyID.FillWeight = 20F;
      resources.ApplyResources(this.KeyID, "KeyID");
      this.KeyID.Name = "KeyID";
      this.KeyID.ReadOnly = true;
      // 
      // CreationTime
      // 
      this.CreationTime.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.CreationTime.DataPropertyName = "CreationTime";
      this.CreationTime.FillWeight = 20F;
      resources.ApplyResources(this.CreationTime, "CreationTime");
      this.CreationTime.Name = "CreationTime";
      this.CreationTime.ReadOnly = true;
      // 
      // ExpirationTime
      // 
      this.ExpirationTime.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.ExpirationTime.DataPropertyName = "ExpirationTime";
      this.ExpirationTime.FillWeight = 10F;
      resources.ApplyResources(this.ExpirationTime, "ExpirationTime");
      this.ExpirationTime.Name = "ExpirationTime";
      this.ExpirationTime.ReadOnly = true;
      // 
      // MasterKey
      // 
      this.MasterKey.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.MasterKey.DataPropertyName = "MasterKey";
      this.MasterKey.FillWeight = 5F;
      resources.ApplyResources(this.MasterKey, "MasterKey");
      this.MasterKey.Name = "MasterKey";
      this.MasterKey.ReadOnly = true;
      // 
      // Usage
      // 
      this.Usage.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.Usage.DataPropertyName = "Usage";
      this.Usage.FillWeight = 10F;
      resources.ApplyResources(this.Usage, "Usage");
      this.Usage.Name = "Usage";
      this.Usage.ReadOnly = true;
      // 
      // KeyEntryDetailsDialog
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.tabControl1);
      this.Name = "KeyEntryDetailsDialog";
      this.tabControl1.ResumeLayout(false);
      this.tabPageGeneral.ResumeLayout(false);
      this.tableLayoutPanel.ResumeLayout(false);
      this.tableLayoutPanel.PerformLayout();
      this.tabPageKeyUserIds.ResumeLayout(false);
      this.tabPageSubKeys.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.dgSubKeys)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.TabControl tabControl1;
    private System.Windows.Forms.TabPage tabPageGeneral;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
    private System.Windows.Forms.Label creationDateLabel;
    private System.Windows.Forms.Label algorithmLabel;
    private System.Windows.Forms.TextBox idTextBox;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.TextBox tbUserId;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.TextBox tbFingerprint;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.TextBox tbKeyTyp;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.TextBox algorithmTextBox;
    private System.Windows.Forms.TextBox creationDateTextBox;
    private System.Windows.Forms.TabPage tabPageKeyUserIds;
    private System.Windows.Forms.Button btRemoveUser;
    private System.Windows.Forms.Button btAddUser;
    private System.Windows.Forms.ListBox lbUserIds;
    private System.Windows.Forms.TabPage tabPageSubKeys;
    private System.Windows.Forms.DataGridView dgSubKeys;
    private System.Windows.Forms.DataGridViewTextBoxColumn Bits;
    private System.Windows.Forms.DataGridViewTextBoxColumn Algorythm;
    private System.Windows.Forms.DataGridViewTextBoxColumn KeyID;
    private System.Windows.Forms.DataGridViewTextBoxColumn CreationTime;
    private System.Windows.Forms.DataGridViewTextBoxColumn ExpirationTime;
    private System.Windows.Forms.DataGridViewCheckBoxColumn MasterKey;
    private System.Windows.Forms.DataGridViewTextBoxColumn Usage;
  }
}
