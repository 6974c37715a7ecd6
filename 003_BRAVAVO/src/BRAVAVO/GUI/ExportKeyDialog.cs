/*
 * Asks whether to back up the private key; each button carries its own DialogResult, so ShowDialog
 * returns Yes, No or Cancel without handlers, with Enter choosing Yes and Escape Cancel.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace BRAVAVO.GUI
{
    public class ExportKeyDialog : Form
    {
        private IContainer components = null;
        private Label label;
        private Panel panel;
        private Button no_button;
        private Button yes_button;
        private Button cancel_button;

        public ExportKeyDialog()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label = new System.Windows.Forms.Label();
            this.panel = new System.Windows.Forms.Panel();
            this.cancel_button = new System.Windows.Forms.Button();
            this.no_button = new System.Windows.Forms.Button();
            this.yes_button = new System.Windows.Forms.Button();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label
            // 
            this.label.AutoSize = true;
            this.label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label.Location = new System.Drawing.Point(0, 0);
            this.label.Name = "label";
            this.label.Padding = new System.Windows.Forms.Padding(8);
            this.label.Size = new System.Drawing.Size(388, 42);
            this.label.TabIndex = 0;
            this.label.Text = "Backup your private key now?";
            // 
            // panel
            // 
            this.panel.Controls.Add(this.cancel_button);
            this.panel.Controls.Add(this.no_button);
            this.panel.Controls.Add(this.yes_button);
            this.panel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel.Location = new System.Drawing.Point(0, 119);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(522, 55);
            this.panel.TabIndex = 1;
            // 
            // cancel_button
            // 
            this.cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel_button.Location = new System.Drawing.Point(350, 20);
            this.cancel_button.Name = "cancel_button";
            this.cancel_button.Size = new System.Drawing.Size(75, 23);
            this.cancel_button.TabIndex = 2;
            this.cancel_button.Text = "Cancel";
            this.cancel_button.UseVisualStyleBackColor = true;
            // 
            // no_button
            // 
            this.no_button.DialogResult = System.Windows.Forms.DialogResult.No;
            this.no_button.Location = new System.Drawing.Point(243, 20);
            this.no_button.Name = "no_button";
            this.no_button.Size = new System.Drawing.Size(101, 23);
            this.no_button.TabIndex = 1;
            this.no_button.Text = "No, do not back up";
            this.no_button.UseVisualStyleBackColor = true;
            // 
            // yes_button
            // 
            this.yes_button.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.yes_button.Location = new System.Drawing.Point(69, 20);
            this.yes_button.Name = "yes_button";
            this.yes_button.Size = new System.Drawing.Size(168, 23);
            this.yes_button.TabIndex = 0;
            this.yes_button.Text = "Yes, back up key now";
            this.yes_button.UseVisualStyleBackColor = true;
            // 
            // ExportKeyDialog
            // 
            this.AcceptButton = this.yes_button;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.cancel_button;
            this.ClientSize = new System.Drawing.Size(522, 174);
            this.ControlBox = false;
            this.Controls.Add(this.label);
            this.Controls.Add(this.panel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportKeyDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Backup Your Private Key";
            this.panel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
