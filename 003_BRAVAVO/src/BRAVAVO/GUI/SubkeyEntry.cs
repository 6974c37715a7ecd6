using System;
using System.Linq;

namespace BRAVAVO.GUI
{
  /// <summary>
  /// Subkey from an OpenPGP key (not smime)
  /// </summary>
  public class SubkeyEntry
  {

    /// <summary>
    /// Gets or sets the algorythm.
    /// </summary>
    /// <value>
    /// The algorythm.
    /// </value>
    public string Algorythm { get; set; }


    /// <summary>
    /// Gets or sets the length of the key in bits.
    /// </summary>
    /// <value>
    /// The length of the key in bits.
    /// </value>
    public int BitStrength { get; set; }

    /// <summary>
    /// Gets or sets the generation date of the subkey.
    /// </summary>
    /// <value>
    /// The creation time.
    /// </value>
    public DateTime CreationTime { get; set; }

    /// <summary>
    /// Gets or sets the expiration time.
    /// </summary>
    /// <value>
    /// The expiration time.
    /// </value>
    public DateTime? ExpirationTime { get; set; }

    /// <summary>
    /// Gets or sets the key ID.
    /// </summary>
    /// <value>
    /// The key ID.
    /// </value>
    public string KeyID { get; set; } 

    /// <summary>
    /// Gets or sets a value indicating whether [master key].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [master key]; otherwise, <c>false</c>.
    /// </value>
    public bool MasterKey { get; set; } 

    /// <summary>
    /// Gets or sets the usage type.
    /// </summary>
    /// <value>
    /// The usage.
    /// </value>
    public string Usage { get; set; } 

    /// <summary>
    /// Gets or sets a value indicating whether the key can be used for encrpyion.
    /// </summary>
    /// <value>
    ///   <c>true</c> if encryption; otherwise, <c>false</c>.
    /// </value>
    public bool Encryption { get; set; } 

    /// <summary>
    /// Initializes a new instance of the <see cref="SubkeyEntry"/> class.
    /// </summary>
    /// <param name="pubKey">The public key to create this object from</param>
    public SubkeyEntry(Org.BouncyCastle.Bcpg.OpenPgp.PgpPublicKey pubKey)
    {
      // Values are copied once here, so later changes to pubKey do not reach this entry.
      Algorythm = Logic.PGP.Utility.GetAlgorithm(pubKey.Algorithm);
      BitStrength = pubKey.BitStrength;
      CreationTime = pubKey.CreationTime;
      // A valid-seconds value of zero means the key does not expire; ExpirationTime then stays
      // null and the grid cell stays empty.
      if (pubKey.GetValidSeconds() > 0)
      {
        // The expiry is counted from the creation time; for example 86400 valid seconds gives
        // creation time plus one day.
        ExpirationTime = CreationTime.AddSeconds(pubKey.GetValidSeconds());
      }
      // Hex without padding, so a key id of 0x0ABC shows as "ABC".
      KeyID = pubKey.KeyId.ToString("X");
      MasterKey = pubKey.IsMasterKey;
      // A key that can encrypt is labelled for encryption only; every other key is labelled for
      // signing, even when it cannot sign.
      Usage = pubKey.IsEncryptionKey ? Localization.LocRm.GetString("KeyUsageEncryption") : Localization.LocRm.GetString("KeyUsageSignature");
      Encryption = pubKey.IsEncryptionKey;
    }

  }
}
