/*
 * Defines four exception types derived from LicenseException, one for each licensing operation:
 * release, validate, activate and update checks. Each adds no state and only forwards its message,
 * and optionally an inner exception, to the base constructors, so callers can catch one
 * operation's failures separately.
 */
using System;
using System.Runtime.InteropServices;

namespace BRAVAVO.Logic.QLM
{
    /// <summary>
    /// ComVisible(false) hides this type from COM clients even if the assembly itself is
    /// COM-visible.
    /// </summary>
    [ComVisible(false)]
    public class ReleaseLicenseException : LicenseException
    {
        public ReleaseLicenseException(string message) : base(message)
        {
        }

        /// <summary>
        /// Passing innerException on keeps the underlying cause available through the base
        /// exception.
        /// </summary>
        public ReleaseLicenseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    [ComVisible(false)]
    public class ValidateLicenseException : LicenseException
    {
        public ValidateLicenseException(string message) : base(message)
        {
        }

        public ValidateLicenseException(string message, Exception innerException) : base(
            message,
            innerException)
        {
        }
    }

    [ComVisible(false)]
    public class ActivateLicenseException : LicenseException
    {
        public ActivateLicenseException(string message) : base(message)
        {
        }

        public ActivateLicenseException(string message, Exception innerException) : base(
            message,
            innerException)
        {
        }
    }

    [ComVisible(false)]
    public class UpdatesCheckException : LicenseException
    {
        public UpdatesCheckException(string message) : base(message)
        {
        }

        public UpdatesCheckException(string message, Exception innerException) : base(
            message,
            innerException)
        {
        }
    }
}
