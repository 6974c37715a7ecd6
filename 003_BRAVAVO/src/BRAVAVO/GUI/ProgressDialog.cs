/*
 * Status window with an image on the left and a status text, plus an OK button that stays hidden
 * until the caller reveals it. With the control box off and OK hidden, the user cannot close the
 * window, so it closes only when the calling code closes it. Setting OKButtonVisible lets the user
 * dismiss it.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace BRAVAVO.GUI
{
    public class ProgressDialog : Form
    {
        public bool OKButtonVisible
        {
            get { return OKButton.Visible; }
            set { OKButton.Visible = value; }
        }

        public bool ProgressIndicationVisible
        {
            get { return this.ProcessIndicationImage.Visible; }
            set { this.ProcessIndicationImage.Visible = value; }
        }

        public string StatusText
        {
            get { return this.StatusLabel.Text; }
            set { this.StatusLabel.Text = value; }
        }

        public ProgressDialog()
        {
            InitializeComponent();

            // The designer already hides the button; setting it again here keeps the property the
            // single switch callers rely on.
            OKButtonVisible = false;
        }

        /// <summary>
        /// Close is called without setting a DialogResult, so a caller that uses ShowDialog
        /// receives Cancel.
        /// </summary>
        private void OKButton_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox ProcessIndicationImage;
        private System.Windows.Forms.Label StatusLabel;
        private System.Windows.Forms.Button OKButton;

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

        #endregion

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressDialog));
            this.ProcessIndicationImage = new System.Windows.Forms.PictureBox();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.OKButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.ProcessIndicationImage)).BeginInit();
            this.SuspendLayout();
            // 
            // ProcessIndicationImage
            // 
            this.ProcessIndicationImage.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.ProcessIndicationImage.Dock = System.Windows.Forms.DockStyle.Left;
            this.ProcessIndicationImage.Image = ((System.Drawing.Image)(resources.GetObject("ProcessIndicationImage.Image")));
            this.ProcessIndicationImage.Location = new System.Drawing.Point(0, 0);
            this.ProcessIndicationImage.Margin = new System.Windows.Forms.Padding(12);
            this.ProcessIndicationImage.Name = "ProcessIndicationImage";
            this.ProcessIndicationImage.Padding = new System.Windows.Forms.Padding(12);
            this.ProcessIndicationImage.Size = new System.Drawing.Size(92, 89);
            this.ProcessIndicationImage.TabIndex = 0;
            this.ProcessIndicationImage.TabStop = false;
            // 
            // StatusLabel
            // 
            this.StatusLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.StatusLabel.Location = new System.Drawing.Point(92, 0);
            this.StatusLabel.Name = "label1";
            this.StatusLabel.Padding = new System.Windows.Forms.Padding(12);
            this.StatusLabel.Size = new System.Drawing.Size(410, 51);
            this.StatusLabel.TabIndex = 1;
            this.StatusLabel.Text = "label1";
            // 
            // OKButton
            // 
            this.OKButton.Location = new System.Drawing.Point(258, 62);
            this.OKButton.Name = "OkButton";
            this.OKButton.Size = new System.Drawing.Size(75, 23);
            this.OKButton.TabIndex = 2;
            this.OKButton.Text = "&OK";
            this.OKButton.UseVisualStyleBackColor = true;
            this.OKButton.Visible = false;
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // ProgressDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(502, 89);
            this.ControlBox = false;
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.StatusLabel);
            this.Controls.Add(this.ProcessIndicationImage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressDialog";
            ((System.ComponentModel.ISupportInitialize)(this.ProcessIndicationImage)).EndInit();
            this.ResumeLayout(false);

        }

    }
}
