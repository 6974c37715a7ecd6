using BRAVAVO.Logic.PGP;
using System;

namespace BRAVAVO.GUI
{
  /// <summary>
  /// Information needed to create a key.
  /// </summary>
  public class KeyGenerationParams
  {
    /// <summary>
    /// Gets or sets the passphrase.
    /// </summary>
    /// <value>
    /// The passphrase.
    /// </value>
    public string Passphrase { get; set; }

    /// <summary>
    /// Gets or sets the type of the master key.
    /// </summary>
    /// <value>
    /// The type of the master key.
    /// </value>
    public string MasterKeyType { get; set; } 

    /// <summary>
    /// Gets or sets the length of the master key in bits.
    /// </summary>
    /// <value>
    /// The length of the master key in bits.
    /// </value>
    public int MasterKeyStrength { get; set; } 

    /// <summary>
    /// Gets or sets the type of the sub key.
    /// </summary>
    /// <value>
    /// The type of the sub key.
    /// </value>
    public string SubKeyType { get; set; } 

    /// <summary>
    /// Gets or sets the length of the sub key in bits.
    /// </summary>
    /// <value>
    /// The sub key bits strength.
    /// </value>
    public int SubKeyStrength { get; set; } 

    /// <summary>
    /// Gets or sets the expiration date of the key including subkeys.
    /// </summary>
    /// <value>
    /// The expiration date.
    /// </value>
    public DateTime? ExpirationDateTime { get; set; }

    /// <summary>
    /// Gets or sets the user ids for the key.
    /// </summary>
    /// <value>
    /// The user ids.
    /// </value>
    public string[] UserIds { get; set; } 
  }
}
