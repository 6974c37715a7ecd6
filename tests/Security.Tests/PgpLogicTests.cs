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

		// Key text imported into the session's key store a second time, or cut off half way, is refused with a message.
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void SessionKeyStoreRefusesARepeatedOrCutOffKey(bool repeated)
		{
			string key = TestKeys.Armor(TestKeys.MakePublicRing("dave-" + Guid.NewGuid().ToString("N") + "@example.org")), message = null;
			Assert.True(BRAVAVO.Logic.Export.RAMKeyStore.Instance.ImportKeyRingFromString(key, ref message));
			Assert.False(BRAVAVO.Logic.Export.RAMKeyStore.Instance.ImportKeyRingFromString(repeated ? key : key.Substring(0, key.Length / 2), ref message));
			Assert.False(string.IsNullOrEmpty(message));
		}

		// Signed text with markup characters reads as written in the HTML that wraps it.
		[Fact]
		public void WrappedSignedTextKeepsItsMarkupCharactersAsText()
		{
			string html = HtmlHelper.WrapSignedMessage(new MemoryStream(Encoding.UTF8.GetBytes("if a < b && c > d: <b>x</b>")));
			Assert.Contains("if a &lt; b &amp;&amp; c &gt; d: &lt;b&gt;x&lt;/b&gt;", html);
		}

		// A wrong passphrase fails the send job; the body's plaintext copy does not stay in the temporary folder.
		[Fact]
		public void FailedSendLeavesNoPlaintextCopy()
		{
			string body = "Hello " + Guid.NewGuid().ToString("N");
			var item = (MailItem)new Application().CreateItem(OlItemType.olMailItem);
			item.Body = body;
			Assert.ThrowsAny<PgpException>(() => MessageEncryptor.EncryptReplaceBody(item, true, true, KeysUtility.SelectPublicSubKeys(new List<KeyInfo> { Key(Bob, false) }), Key(Alice, true), "wrong".ToCharArray()));
			Assert.DoesNotContain(Directory.GetFiles(FileSystemUtility.TempPath), f => File.ReadAllText(f).Contains(body));
		}

		// A PGP/MIME mail (multipart/encrypted) whose encrypted part has a name of the sender's choosing: the part is saved for decryption.
		[Fact]
		public void MultipartEncryptedMailSavesItsEncryptedPartWhateverItsName()
		{
			string part = Path.Combine(TestKeys.TempFolder(), "msg.asc");
			File.WriteAllBytes(part, Send(Pass));
			var item = (MailItem)new Application().CreateItem(OlItemType.olMailItem);
			item.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/content-type", "multipart/encrypted; protocol=\"application/pgp-encrypted\"; boundary=\"b\"");
			item.Attachments.Add(part);
			using (var helper = new EncryptedMessageHelper())
			{
				string saved = helper.GetEncryptedMessageInfo(item).EncryptedAttachmentTempPath;
				Assert.Equal(File.ReadAllBytes(part), saved == null ? null : File.ReadAllBytes(saved));
			}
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

		// The clipboard key check run twice on one key, then the same key loaded from its file: the key store takes it each time.
		[Fact]
		public void KeyStoreTakesAKeyItAlreadyHolds()
		{
			string key = TestKeys.Armor(TestKeys.MakePublicRing("erin-" + Guid.NewGuid().ToString("N") + "@example.org")), file = Path.Combine(TestKeys.TempFolder(), "erin.asc"), problem = null;
			File.WriteAllText(file, key);
			Assert.True(PgpKeyStore.GetInstance().TryParseKeyText(key, ref problem));
			Assert.True(PgpKeyStore.GetInstance().TryParseKeyText(key, ref problem));
			PgpKeyStore.GetInstance().LoadKeyRingFile(file);
		}

		// A settings file of another version, with the element of a setting no longer there and the rest in another order: each setting is read.
		[Fact]
		public void SettingsOfAnotherVersionAreReadWhateverTheirOrder()
		{
			var options = BRAVAVO.Options.Default;
			int before = options.RememberPassphraseMinutes;
			options.RememberPassphraseMinutes = 37;
			options.Save();
			try
			{
				var settings = System.Xml.Linq.XDocument.Load(XmlSettingsProvider.GetSettingsFilePath);
				settings.Root.ReplaceNodes(new[] { new System.Xml.Linq.XElement("Removed", "x") }.Concat(settings.Root.Elements().Reverse().ToList()));
				settings.Save(XmlSettingsProvider.GetSettingsFilePath);
				options.Reload();
				Assert.Equal(37, options.RememberPassphraseMinutes);
			}
			finally
			{
				options.RememberPassphraseMinutes = before;
				options.Save();
			}
		}

		// Two parts of one file name holding '=', the name given on the disposition line or on the part header line: each part keeps
		// the whole name and its own file.
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void AttachmentPartsOfOneNameKeepTheNameAndTheirOwnFiles(bool onPartHeader)
		{
			string file = Path.Combine(TestKeys.TempFolder(), "parts.txt"), input = "";
			foreach (var content in new[] { "First", "Second" })
				input += Localization.ResourceStrings.mX() + ": attachment; " + Localization.ResourceStrings.mx() + "=b1\n"
					+ (onPartHeader ? Localization.ResourceStrings.mz() + "; " + Localization.ResourceStrings.NA() : Localization.ResourceStrings.mX() + ": attachment; " + Localization.ResourceStrings.my()) + "=a=b.txt\n"
					+ Localization.ResourceStrings.mZ() + ": " + Localization.ResourceStrings.mw() + "\n\n" + Convert.ToBase64String(Encoding.UTF8.GetBytes(content)) + "\n" + Localization.ResourceStrings.Na() + "b1\n";
			File.WriteAllText(file, input);
			var parts = AttachmentReader.ReadAttachments(file);
			Assert.Equal(new[] { "a=b.txt", "a=b.txt" }, parts.Select(p => p.OutputName));
			Assert.Equal(new[] { "First", "Second" }, parts.Select(p => File.ReadAllText(p.SavedPath)));
		}

		// The DSA/ElGamal key type: the encryption subkey's group is a safe prime with generator 2, and the stored pair signs, encrypts and decrypts.
		[Fact]
		public void DsaElGamalKeyHasASafePrimeGroupAndDecryptsAndVerifies()
		{
			string user = "carol-" + Guid.NewGuid().ToString("N") + "@example.org";
			KeyRings rings = KeyRingBuilder.GenerateKeyRings(new KeyGenerationParams { MasterKeyType = "DSA", MasterKeyStrength = 1024, SubKeyType = "Sub key", SubKeyStrength = 2048, Passphrase = Pass, UserIds = new[] { user } });
			var group = ((Org.BouncyCastle.Crypto.Parameters.ElGamalPublicKeyParameters)rings.PgpPublicKeyRing.GetPublicKeys().Cast<PgpPublicKey>().Single(k => !k.IsMasterKey).GetKey()).Parameters;
			Assert.Equal(Org.BouncyCastle.Math.BigInteger.Two, group.G);
			Assert.True(group.P.ShiftRight(1).IsProbablePrime(20));
			KeysUtility.SaveKeyRing(rings.PgpSecretKeyRing, rings.PgpSecretKeyRing.GetSecretKey().KeyId.ToString("X16"), null);
			KeysUtility.SaveKeyRing(rings.PgpPublicKeyRing, rings.PgpPublicKeyRing.GetPublicKey().KeyId.ToString("X16"), null);
			var item = (MailItem)new Application().CreateItem(OlItemType.olMailItem);
			item.Body = "Hello";
			MessageEncryptor.EncryptReplaceBody(item, true, true, KeysUtility.SelectPublicSubKeys(new List<KeyInfo> { Key(user, false) }), Key(user, true), Pass.ToCharArray());
			var result = Open(Encoding.UTF8.GetBytes(item.Body), user, Pass, out string text);
			Assert.True(result.Success && result.Verified == true && result.IntegrityVerified, result.Message);
			Assert.StartsWith("Hello", text);
		}
	}
}
