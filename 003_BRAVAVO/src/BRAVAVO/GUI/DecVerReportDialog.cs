/*
 * Shows a text report in a fixed dialog whose link ranges open files in Explorer. Callers set
 * either Report, for plain text with no links, or LinkAreasReport, whose text carries (start,
 * length) ranges gathered with AddLinkArea. A click passes the linked text itself as a path to
 * Explorer, but only when that file exists. The OK button and a user close both just hide the
 * form, so one instance can be shown again with a new report.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

namespace BRAVAVO.GUI
{
    public class DecVerReportDialog : Form
    {
        private IContainer components = null;
        private Button continueButton;
        private TableLayoutPanel tableLayoutPanel1;
        private LinkLabel linkLabel1;

        /// <summary>
        /// Prefix put before every value written to Title; change it before setting Title, because
        /// Title reads it only at the moment it is set.
        /// </summary>
        public string FixedPartOfTitle { get => fixedPartOfTitle; set => fixedPartOfTitle = value; }

        public string Report
        {
            get
            {
                return linkLabel1.Text;
            }
            set
            {
                // Clearing the link area and links first leaves the new text with no clickable
                // part.
                linkLabel1.LinkArea = new LinkArea(0, 0);
                linkLabel1.Links.Clear();
                linkLabel1.Text = value;
            }
        }

        public LinkAreasReport LinkAreasReport  //to re-set link areas for new LinkAreas
        {
            set
            {
                linkLabel1.Links.Clear();
                if (value.LinkAreas != null)
                {
                    // Each tuple is (start, length), and the link data is that substring: for the
                    // text "Saved to C:\a.txt" the area (9, 8) links "C:\a.txt" and carries it as
                    // the path to open.
                    foreach (Tuple<int, int> linkArea in value.LinkAreas)
                        linkLabel1.Links.Add(linkArea.Item1, linkArea.Item2, value.Text.Substring(linkArea.Item1, linkArea.Item2));
                }
                linkLabel1.Text = value.Text;
            }
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string target = e.Link.LinkData as string;
            // File.Exists is false for null, empty or missing paths, so such clicks do nothing.
            if (!File.Exists(target))
                return;
            // Quoting keeps a path with spaces as one argument for Explorer.
            string targetPath = @"""" + target + @"""";
            Process.Start("explorer", targetPath);
        }

        /// <summary>
        /// For example, Title = "x.txt" gives the caption "E-Verschlüsseln x.txt".
        /// </summary>
        public string Title { set => Text = fixedPartOfTitle + value; }

        private string fixedPartOfTitle = "E-Verschlüsseln ";

        public DecVerReportDialog()
        {
            InitializeComponent();
        }

        public DecVerReportDialog(string report)
        {
            InitializeComponent();
            Report = report;
        }
        private void CloseButton_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Hide();
        }

        private void DecVerReportDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Application exit, owner close and shutdown close the form.
            if (e.CloseReason != CloseReason.UserClosing)
                return;
            Hide();
            // Cancelling the user's close keeps the form alive after Hide, so the caller can reuse it.
            e.Cancel = true;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DecVerReportDialog));
            this.continueButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // continueButton
            // 
            resources.ApplyResources(this.continueButton, "okButton");
            this.continueButton.Name = "okButton";
            this.continueButton.UseVisualStyleBackColor = true;
            this.continueButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.continueButton, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.linkLabel1, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // linkLabel1
            // 
            resources.ApplyResources(this.linkLabel1, "linkLabel1");
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // DecVerReportDialog
            // 
            this.AcceptButton = this.continueButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DecVerReportDialog";
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DecVerReportDialog_FormClosing);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }

    /// <summary>
    /// Holds report text and the link ranges within it; LinkAreas stays null until the first
    /// AddLinkArea call creates it.
    /// </summary>
    public class LinkAreasReport
    {
        private string text;
        private List<Tuple<int, int>> linkAreas;
        public string Text { get => text; set => text = value; }
        public List<Tuple<int, int>> LinkAreas { get => linkAreas; private set => linkAreas = value; }

        public void AddLinkArea(Tuple<int,int> linkArea)
        {
            if (LinkAreas == null)
                LinkAreas = new List<Tuple<int, int>>();
            LinkAreas.Add(linkArea);
        }
    }
}
