using System;
using System.Windows.Forms;
using BRAVAVO.Res;

namespace BRAVAVO.Logic.QLM
{
    /// <summary>
    /// The licence library could not be set up here; the add-in shows it and unloads.
    /// </summary>
    public class EnvironmentException : Exception
    {
        public EnvironmentException(Exception innerException) : base(innerException.Message, innerException)
        {
        }

        public void Show()
        {
            MessageBox.Show(Message, Messages.msg_err_env_exception_caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
