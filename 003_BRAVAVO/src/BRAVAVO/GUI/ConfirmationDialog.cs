using System.Windows.Forms;

namespace BRAVAVO.GUI
{
    /// <summary>
    /// Shared message box of the add-in: a notice with OK shown non-modal, or a Yes/No question
    /// shown modal. Closing only hides it, so the one instance is reused.
    /// </summary>
    public class ConfirmationDialog : Form
    {
        private Label label;
        private FlowLayoutPanel panel;
        private Button okButton;
        private Button yesButton;
        private Button noButton;

        public string Message
        {
            get { return label.Text; }
            set { label.Text = value; }
        }

        public MessageBoxButtons MessageBoxButtons
        {
            set
            {
                bool ok = value == MessageBoxButtons.OK;
                okButton.Visible = ok;
                yesButton.Visible = noButton.Visible = !ok;
                AcceptButton = ok ? okButton : yesButton;
                CancelButton = ok ? okButton : noButton;
            }
        }

        public ConfirmationDialog()
        {
            InitializeComponent();
            MessageBoxButtons = MessageBoxButtons.OK;
        }

        public new void Show(IWin32Window owner)
        {
            if (Visible)
                Activate();
            else
                base.Show(owner);
        }

        public DialogResult ShowDialogEx(IWin32Window owner)
        {
            // A form that is shown non-modal cannot be shown modal; and Mono's modal loop leaves
            // a form that was shown before disabled, so it is enabled once the loop runs.
            Hide();
            if (IsHandleCreated)
                BeginInvoke(new System.Action(() => Enabled = true));
            return ShowDialog(owner);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!Modal && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }

        private Button NewButton(string text, DialogResult result)
        {
            Button b = new Button() { Text = text, DialogResult = result, Size = new System.Drawing.Size(75, 23), UseVisualStyleBackColor = true };
            panel.Controls.Add(b);
            return b;
        }

        private void InitializeComponent()
        {
            this.label = new Label() { Dock = DockStyle.Fill, Padding = new Padding(8) };
            this.panel = new FlowLayoutPanel() { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
            this.noButton = NewButton("No", DialogResult.No);
            this.yesButton = NewButton("Yes", DialogResult.Yes);
            this.okButton = NewButton("OK", DialogResult.OK);
            this.okButton.Click += (s, e) => { if (!Modal) Hide(); };
            this.noButton.TabIndex = 2;
            this.ClientSize = new System.Drawing.Size(420, 140);
            this.Controls.Add(this.label);
            this.Controls.Add(this.panel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Confirmation";
        }
    }
}
