// ReSharper disable InconsistentNaming
using System.Reflection;
using System.Runtime.InteropServices;

namespace BRAVAVO.Logic.QLM
{
  /// <summary>
  /// Holds fixed licensing settings as private constants, each exposed unchanged through a
  /// read-only static property. ComVisible(false) keeps the class out of COM type exposure.
  /// </summary>
  [ComVisible(false)]
      [Obfuscation(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
  internal static class Const
  {
    /// <summary>
    /// Null, so BuiltinTrialKey returns null and callers must handle a missing trial key.
    /// </summary>
    private const string _BuiltinTrialKey = null;

    private const string _ZaltenorWebServiceUrl = "http://license.vendor.example/qlmwebservice/qlmservice.asmx";
    private const string _CommunicationEncryptionKey = "{COMMUNICATION-ENCRYPTION-KEY}";
    private const string _ProductName = "Zaltenor Open PGP";
    private const int _ProductID = 10;
    private const string _ProductEncryptionKey = "{PRODUCT-ENCRYPTION-KEY}";
    private const string _PublicKey = "PUBLIC_KEY_PLACEHOLDER";
    private const string _ProductGUIDPersistenceKey = "{57316cef-f34d-444b-bf15-f3bf5fd21a7b}";
    /// <summary>
    /// Major and minor are read separately through QlmProductVersionMajor and
    /// QlmProductVersionMinor; together they give 1.0.
    /// </summary>
    private const int _QlmProductVersionMajor = 1;
    private const int _QlmProductVersionMinor = 0;

    /// <summary>
    /// Returns null, because _BuiltinTrialKey is declared null.
    /// </summary>
    public static string BuiltinTrialKey
    {
      get
      {
        return _BuiltinTrialKey;
      }
    }

    public static string CommunicationEncryptionKey
    {
      get
      {
        return _CommunicationEncryptionKey;
      }
    }

    public static string ZaltenorWebServiceUrl
    {
      get
      {
        return _ZaltenorWebServiceUrl;
      }
    }

    public static int ProductID
    {
      get
      {
        return _ProductID;
      }
    }

    public static string ProductName
    {
      get
      {
        return _ProductName;
      }
    }

    public static string ProductEncryptionKey
    {
      get
      {
        return _ProductEncryptionKey;
      }
    }

    /// <summary>
    /// Returns the braced GUID text exactly as declared, braces included.
    /// </summary>
    public static string ProductGUIDPersistenceKey
    {
      get
      {
        return _ProductGUIDPersistenceKey;
      }
    }

    public static string PublicKey
    {
      get
      {
        return _PublicKey;
      }
    }

    public static int QlmProductVersionMajor
    {
      get
      {
        return _QlmProductVersionMajor;
      }
    }

    public static int QlmProductVersionMinor
    {
      get
      {
        return _QlmProductVersionMinor;
      }
    }
  }
}
// ReSharper restore InconsistentNaming
