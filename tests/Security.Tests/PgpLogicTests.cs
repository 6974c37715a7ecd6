using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BRAVAVO.GUI;
using BRAVAVO.Logic;
using BRAVAVO.Logic.PGP;
using Microsoft.Office.Interop.Outlook;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Support;
using Xunit;

namespace Security.Tests
{
	public class PgpLogicTests
	{
		const string Pass = "secret";
		static readonly string Alice = "alice-" + Guid.NewGuid().ToString("N") + "@example.org", Bob = "bob-" + Guid.NewGuid().ToString("N") + "@example.org";

		// Key pairs made and stored as the key generation screen does.
		static PgpLogicTests()
		{
			foreach (var user in new[] { Alice, Bob })
			{
				KeyRings rings = KeyRingBuilder.GenerateKeyRings(new KeyGenerationParams { MasterKeyType = "RSA", MasterKeyStrength = 1024, SubKeyType = "RSA", SubKeyStrength = 1024, Passphrase = Pass, UserIds = new[] { user } });
				KeysUtility.SaveKeyRing(rings.PgpSecretKeyRing, rings.PgpSecretKeyRing.GetSecretKey().KeyId.ToString("X16"), null);
				KeysUtility.SaveKeyRing(rings.PgpPublicKeyRing, rings.PgpPublicKeyRing.GetPublicKey().KeyId.ToString("X16"), null);
			}
		}

		static KeyInfo Key(string user, bool secret) => KeysUtility.GetExistingKeyrings(!secret, secret).Single(k => k.UserId.Contains(user));

		// The send job: the body is signed by Alice and encrypted for Alice and Bob.
		static byte[] Send(string passphrase)
		{
			var item = (MailItem)new Application().CreateItem(OlItemType.olMailItem);
			item.Body = "Hello";
			MessageEncryptor.EncryptReplaceBody(item, true, true, KeysUtility.SelectPublicSubKeys(new List<KeyInfo> { Key(Alice, false), Key(Bob, false) }), Key(Alice, true), passphrase.ToCharArray());
			return Encoding.UTF8.GetBytes(item.Body);
		}

		// The open job: the recipient's secret key decrypts, the key store gives the signer's key.
		static DecryptionVerificationResult Open(byte[] message, string user, string passphrase, out string text)
		{
			var decryptor = new MessageDecryptor();
			decryptor.OnPassphraseRequired += (s, e) => { e.Passphrases = new Dictionary<long, char[]> { { e.KeyIds[0], passphrase.ToCharArray() } }; e.Resume = true; };
			decryptor.OnSignatureVerificationKeyRequired += (s, e) => e.PublicKey = KeysUtility.GetExistingKeyrings(true, false).Where(k => k.FilePath != null)
				.SelectMany(k => KeysUtility.GetPublicKeyRingFromPath(k.FilePath).GetPublicKeys().Cast<PgpPublicKey>()).FirstOrDefault(k => k.KeyId == e.KeyId);
			var output = new MemoryStream();
			var result = decryptor.DecryptStream(new MemoryStream(message), new List<KeyInfo> { Key(user, true) }, output, out _);
			text = Encoding.UTF8.GetString(output.ToArray());
			return result;
		}

		[Fact]
		public void SignedAndEncryptedForTwoRecipientsEachDecryptsAndVerifies()
		{
			byte[] message = Send(Pass);
			foreach (var user in new[] { Alice, Bob })
			{
				var result = Open(message, user, Pass, out string text);
				Assert.True(result.Success, result.Message);
				Assert.True(result.Verified);
				Assert.True(result.IntegrityVerified);
				Assert.StartsWith("Hello", text);
			}
		}
	}
}
