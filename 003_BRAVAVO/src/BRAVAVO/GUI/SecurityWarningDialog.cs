/*
 * Defines security problem kinds, pairs warning texts with a kind, and shows the texts in a modal
 * dialog. The caller assigns Warnings before showing it; only the texts are displayed, and the
 * buttons close the form through their DialogResult values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BRAVAVO.GUI
{
    public enum SecurityWaningKind
    {
        NoMDC,
        InvalidMDC,
        InvalidSignature,
        NoSignature
    }

    public class SecurityWarningInfo
    {
        public string Text { get; private set; }
        public SecurityWaningKind Kind { get; private set; }

        public SecurityWarningInfo(string text, SecurityWaningKind kind)
        {
            Text = text;
            Kind = kind;
        }
    }

    /// <summary>
    /// Lists the security problems of a decrypted or verified item. Continue returns OK; Abort
    /// (also Esc) returns Abort, and the caller then neither opens nor saves the content.
    /// </summary>
    public class SecurityWarningDialog : Form
    {
        private Label label;
        private TextBox warningsBox;
        private FlowLayoutPanel panel;
        private Button continueButton;
        private Button abortButton;

        public List<SecurityWarningInfo> Warnings
        {
            // Two warnings A and B show as A, a blank line, then B.
            set { warningsBox.Text = string.Join(Environment.NewLine + Environment.NewLine, value.Select(w => w.Text)); }
        }

        public SecurityWarningDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The fill box is added first so docking sizes it last, into the space the label and panel
        /// leave.
        /// </summary>
        private void InitializeComponent()
        {
            this.label = new Label() { Dock = DockStyle.Top, Height = 30, Padding = new Padding(8, 8, 8, 0), Text = "This item has the following security problems:" };
            this.warningsBox = new TextBox() { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, TabStop = false };
            this.panel = new FlowLayoutPanel() { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
            this.abortButton = new Button() { Text = "Abort", DialogResult = DialogResult.Abort, Size = new System.Drawing.Size(75, 23), UseVisualStyleBackColor = true };
            this.continueButton = new Button() { Text = "Continue", DialogResult = DialogResult.OK, Size = new System.Drawing.Size(75, 23), UseVisualStyleBackColor = true };
            this.abortButton.TabIndex = 1;
            this.panel.Controls.Add(this.abortButton);
            this.panel.Controls.Add(this.continueButton);
            this.AcceptButton = this.continueButton;
            this.CancelButton = this.abortButton;
            this.ClientSize = new System.Drawing.Size(440, 220);
            this.Controls.Add(this.warningsBox);
            this.Controls.Add(this.label);
            this.Controls.Add(this.panel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Security Warning";
        }
    }
}
