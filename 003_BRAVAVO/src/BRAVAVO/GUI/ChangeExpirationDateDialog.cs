/*
 * Dialog for picking a date; InitializeComponent builds its picker and OK/Cancel buttons.
 */
using System.Windows.Forms;

namespace BRAVAVO.GUI
{
    public partial class ChangeExpirationDateDialog : Form
    {
        public ChangeExpirationDateDialog()
        {
            InitializeComponent();
        }
    }
}
