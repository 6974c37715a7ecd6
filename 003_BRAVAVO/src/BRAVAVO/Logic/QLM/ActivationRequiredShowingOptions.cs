/*
 * Carries settings for showing an activation-required message: the message text, two mode
 * switches, and an optional automatic close with a timeout. Each constructor forwards to
 * Initialize and fills the arguments it does not take with false, zero or an empty message.
 */
namespace BRAVAVO.Logic.QLM
{
    public class ActivationRequiredShowingOptions
    {
        private string m_Message;
        private bool m_AdditionalMessageOnly;
        private bool m_CancelSendMode;
        private bool m_AutoCloseWindow;
        private int m_AutoCloseWindowTimeout;

        public ActivationRequiredShowingOptions()
        {
            this.Initialize(string.Empty, false, false, false, 0);
        }

        public ActivationRequiredShowingOptions(string message, bool additionalMessageOnly)
        {
            this.Initialize(message, additionalMessageOnly, false, false, 0);
        }

        public ActivationRequiredShowingOptions(string message, bool additionalMessageOnly, bool cancelSendMode)
        {
            this.Initialize(message, additionalMessageOnly, cancelSendMode, false, 0);
        }

        public ActivationRequiredShowingOptions(string message, bool additionalMessageOnly, bool cancelSendMode, bool autoCloseWindow)
        {
            // Only this overload picks a non-zero default. Enabling auto close without a timeout
            // gives a timeout of 10, while the full overload below passes the caller's value
            // unchanged, even zero or a negative number.
            this.Initialize(message, additionalMessageOnly, cancelSendMode, autoCloseWindow, 10);
        }

        public ActivationRequiredShowingOptions(string message, bool additionalMessageOnly, bool cancelSendMode, bool autoCloseWindow, int autoCloseWindowTimeout)
        {
            this.Initialize(message, additionalMessageOnly, cancelSendMode, autoCloseWindow, autoCloseWindowTimeout);
        }

        /// <summary>
        /// The properties are plain wrappers over these fields with no checks, so any value set
        /// later replaces what a constructor stored.
        /// </summary>
        private void Initialize(string message, bool additionalMessageOnly, bool cancelSendMode, bool autoCloseWindow, int autoCloseWindowTimeout)
        {
            m_Message = message;
            m_AdditionalMessageOnly = additionalMessageOnly;
            m_CancelSendMode = cancelSendMode;
            m_AutoCloseWindow = autoCloseWindow;
            m_AutoCloseWindowTimeout = autoCloseWindowTimeout;
        }

        public string Message
        {
            get { return m_Message; }
            set { m_Message = value; }
        }

        public bool AdditionalMessageOnly
        {
            get { return m_AdditionalMessageOnly; }
            set { m_AdditionalMessageOnly = value; }
        }

        public bool CancelSendMode
        {
            get { return m_CancelSendMode; }
            set { m_CancelSendMode = value; }
        }

        public bool AutoCloseWindow
        {
            get { return m_AutoCloseWindow; }
            set { m_AutoCloseWindow = value; }
        }

        public int AutoCloseWindowTimeout
        {
            get { return m_AutoCloseWindowTimeout; }
            set { m_AutoCloseWindowTimeout = value; }
        }
    }
}
