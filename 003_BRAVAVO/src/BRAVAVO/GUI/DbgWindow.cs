/*
 * Shows an array of log4net logging events as rows of a grid that fills the whole window; the
 * caller assigns Events and the grid binds to that array directly.
 */
using System.Windows.Forms;
using log4net.Core;

namespace BRAVAVO.GUI
{
    public class DbgWindow : Form
    {
        private System.ComponentModel.IContainer components;
        private DataGridView dataGridView1;

        public LoggingEvent[] Events
        {
            get
            {
                // Returns null when the grid holds no data or was bound to something other than a
                // LoggingEvent array.
                return dataGridView1.DataSource as LoggingEvent[];
            }
            set
            {
                dataGridView1.DataSource = value;
            }
        }
        public DbgWindow()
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
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Location = new System.Drawing.Point(0, 0);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.Size = new System.Drawing.Size(911, 484);
            this.dataGridView1.TabIndex = 0;
            // 
            // DbgWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(911, 484);
            this.Controls.Add(this.dataGridView1);
            this.Name = "DbgWindow";
            this.Text = "DbgWindow";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
