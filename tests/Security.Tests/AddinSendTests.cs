/*
 * Drives the add-in end to end: each test writes key rings into a temporary home, runs OutlookHost
 * under mono with a scripted list of actions, and checks both what the host prints and the .eml
 * file it saves for the sent mail. MakeKey writes into home/BRAVAVO/Keys before Host starts, so
 * the keys are in place when the host runs. Sent fails with the host's output as its message when
 * no mail file was written. Open undoes the sending side with the recipient's secret ring and the
 * sender's public ring. xUnit makes a new instance for each test, so every test gets a fresh home
 * and fresh addresses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using BRAVAVO.GUI;
using BRAVAVO.Logic;
using BRAVAVO.Logic.PGP;
using BRAVAVO.Res;
using EHKP;
using HkpServer;
using MimeKit;
using Support;
using Xunit;

namespace Security.Tests
{
	// Jobs 1, 2, 3 and 8 of the add-in, run by examples/OutlookHost over the stand-ins in a home (settings, keys) of their own.
	public class AddinSendTests
	{
		const string Pass = "pass-1234";
		readonly string home = TestKeys.TempFolder(), alice = Address("alice"), bob = Address("bob");

		static string Address(string name) => name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.org";

		// A key pair made as the key generation does, saved into the host's key folder.
		KeyRings MakeKey(string user, bool withSecret = true)
		{
			// Every key is protected by Pass, which the scripted answers and Open give back; user
			// is the only user id.
			var rings = KeyRingBuilder.GenerateKeyRings(new KeyGenerationParams { MasterKeyType = "RSA", MasterKeyStrength = 1024, SubKeyType = "RSA", SubKeyStrength = 1024, Passphrase = Pass, UserIds = new[] { user } });
			// The file name is the key id as 16 upper-case hex digits, with .pkr for the public
			// ring and .skr for the secret ring; CreateDirectory makes home/BRAVAVO/Keys when it
			// is missing.
			var path = Path.Combine(Directory.CreateDirectory(Path.Combine(home, "BRAVAVO", "Keys")).FullName, rings.PgpPublicKeyRing.GetPublicKey().KeyId.ToString("X16"));
			KeysUtility.SaveKeyRing(path + ".pkr", rings.PgpPublicKeyRing);
			// With withSecret false, the host gets only the public ring, so it can encrypt to that
			// user but cannot decrypt.
			if (withSecret) KeysUtility.SaveKeyRing(path + ".skr", rings.PgpSecretKeyRing);
			return rings;
		}

		// OutlookHost run by Alice on the given actions; what it prints.
		string Host(params string[] actions)
		{
			// Each action is quoted as one argument, so an action with spaces, such as a subject
			// or body, reaches the host whole; Host("answer", "Later") runs: mono OutlookHost.exe
			// "answer" "Later".
			var start = new ProcessStartInfo("mono", "OutlookHost.exe \"" + string.Join("\" \"", actions) + "\"") { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false, RedirectStandardOutput = true };
			// Both XDG folders point at home, so the host's settings and keys stay inside this
			// test's folder; OUTLOOK_ADDRESS makes Alice the user.
			start.EnvironmentVariables["XDG_CONFIG_HOME"] = start.EnvironmentVariables["XDG_DATA_HOME"] = home;
			start.EnvironmentVariables["OUTLOOK_ADDRESS"] = alice;
			// MONO_IOMAP=all lets mono map Windows-style paths, with backslashes and any letter
			// case, onto the file system.
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (var host = Process.Start(start))
			{
				// The output is read asynchronously before waiting, so a host that fills the pipe
				// cannot block WaitForExit; after two minutes the host is killed, and whatever it
				// printed is still returned.
				var output = host.StandardOutput.ReadToEndAsync();
				if (!host.WaitForExit(120000)) host.Kill();
				return output.Result;
			}
		}

		static MimeMessage Sent(string output, string file)
		{
			// Checking for the file first reports the host's output when no mail was saved,
			// instead of a load error.
			Assert.True(File.Exists(file), output);
			return MimeMessage.Load(file);
		}

		// The recipient's secret key decrypts, the sender's public key verifies, as the open job does.
		static string Open(string armored, KeyRings recipient, KeyRings sender)
		{
			var path = Path.Combine(TestKeys.TempFolder(), "recipient.skr");
			KeysUtility.SaveKeyRing(path, recipient.PgpSecretKeyRing);
			var decryptor = new MessageDecryptor();
			// Pass is given for the first key id asked for, and decryption resumes.
			decryptor.OnPassphraseRequired += (s, e) => { e.Passphrases = new Dictionary<long, char[]> { { e.KeyIds[0], Pass.ToCharArray() } }; e.Resume = true; };
			decryptor.OnSignatureVerificationKeyRequired += (s, e) => e.PublicKey = sender.PgpPublicKeyRing.GetPublicKey(e.KeyId);
			var output = new MemoryStream();
			var result = decryptor.DecryptStream(new MemoryStream(Encoding.UTF8.GetBytes(armored)), new List<KeyInfo> { KeyInfo.FromPGPSecretKey(recipient.PgpSecretKeyRing.GetSecretKey(), path, false) }, output, out _);
			// All three must hold: decrypted, signature verified and integrity checked; the
			// message explains a failure.
			Assert.True(result.Success && result.Verified == true && result.IntegrityVerified, result.Message);
			return Encoding.UTF8.GetString(output.ToArray());
		}

		[Fact]
		public void StartUpWithoutAKeyOffersTheSetupWizard()
		{
			// No key was made, so the host must offer the setup wizard on its own.
			Assert.Contains("dialog: Setup Wizard", Host("answer", "Later", "wait", "4000"));
		}

		[Fact]
		public void EncryptedAndSignedMailWithAttachmentDecryptsAndVerifies()
		{
			KeyRings sender = MakeKey(alice), recipient = MakeKey(bob, false);
			string file = Path.Combine(home, "report.txt"), sent = Path.Combine(home, "sent.eml");
			// The sent mail is saved and read back on its way; the attachment keeps its bytes (LF line ends).
			File.WriteAllText(file, "The numbers.\n1,2\n");
			var output = Host("compose", bob, "Report", "Hello Bob", file, "click", "decVerifyMessage", "click", "decVerifyMsgDontEncrypt", "answer", "=" + Pass + "+OK", "send", "save-sent", sent);
			Assert.Contains("The message was sent encrypted and signed.", output);
			var mail = Sent(output, sent);
			Assert.StartsWith("Hello Bob", Open(mail.TextBody, recipient, sender));
			var attachment = new MemoryStream();
			// Single fails if the encrypted attachment is missing or appears twice; it carries the
			// .pgp suffix.
			mail.Attachments.OfType<MimePart>().Single(a => a.FileName == "report.txt.pgp").Content.DecodeTo(attachment);
			Assert.Equal("The numbers.\n1,2\n", Open(Encoding.UTF8.GetString(attachment.ToArray()), recipient, sender));
		}

		// Two attachments of one name, from two folders: each is sent encrypted from its own content.
		[Fact]
		public void TwoAttachmentsOfOneNameKeepTheirOwnContent()
		{
			KeyRings sender = MakeKey(alice), recipient = MakeKey(bob, false);
			string first = Path.Combine(Directory.CreateDirectory(Path.Combine(home, "a")).FullName, "report.txt"), second = Path.Combine(Directory.CreateDirectory(Path.Combine(home, "b")).FullName, "report.txt"), sent = Path.Combine(home, "sent.eml");
			File.WriteAllText(first, "First.");
			File.WriteAllText(second, "Second.");
			var output = Host("compose", bob, "Reports", "Hello Bob", first + "," + second, "click", "decVerifyMessage", "click", "decVerifyMsgDontEncrypt", "answer", "=" + Pass + "+OK", "send", "save-sent", sent);
			// Both parts of the same name are kept; Select is lazy, so the decryption runs when
			// OrderBy is enumerated inside Assert.Equal.
			var contents = Sent(output, sent).Attachments.OfType<MimePart>().Where(a => a.FileName == "report.txt.pgp").Select(a =>
			{
				var data = new MemoryStream();
				a.Content.DecodeTo(data);
				return Open(Encoding.UTF8.GetString(data.ToArray()), recipient, sender);
			});
			// Ordering makes the check independent of attachment order, while each content must
			// still appear exactly once.
			Assert.Equal(new[] { "First.", "Second." }, contents.OrderBy(c => c));
		}

		[Fact]
		public void SignedMailCarriesTheNoLicenceNoteAndVerifies()
		{
			KeyRings sender = MakeKey(alice);
			MakeKey(bob, false);
			string sent = Path.Combine(home, "sent.eml");
			var body = Sent(Host("compose", bob, "Note", "Hello Bob", "click", "decVerifyMsgDontEncrypt", "answer", "=" + Pass + "+OK", "send", "save-sent", sent), sent).TextBody;
			// The no-licence note must be part of the body that is then verified as signed.
			Assert.Contains(Messages.msg_plain_encrypted_with, body);
			var decryptor = new MessageDecryptor();
			decryptor.OnSignatureVerificationKeyRequired += (s, e) => e.PublicKey = sender.PgpPublicKeyRing.GetPublicKey(e.KeyId);
			// The whole body is verified with Alice's public key, so any change to the note or the
			// text fails; message explains a failure.
			Assert.True(decryptor.VerifyStream(new MemoryStream(Encoding.UTF8.GetBytes(body)), new MemoryStream(), out _, out string message), message);
		}

		// The key-server list is set in Options and read back at the next start, where the search for the missing key uses it.
		[Fact]
		public void MissingRecipientKeyCancelsTheSendNamesTheRecipientAndIsFoundOnTheKeyServer()
		{
			MakeKey(alice);
			int port = TestKeys.FreePort();
			using (new KeyServer(port, TestKeys.TempFolder()))
			{
				string server = "http://127.0.0.1:" + port, message = null;
				Assert.True(Client.UploadKeyToServer(server, TestKeys.Armor(TestKeys.MakePublicRing(bob)), ref message), message);
				Host("answer", "Key servers+Add..." + string.Concat(Enumerable.Repeat("+Remove", 7)) + "+Save", "answer", "=" + server + "+Use as default key server+OK", "click", "fmsbAttachPubKeys");
				// KeyServers holds an XML document as text, so it is parsed a second time to read
				// the server addresses.
				Assert.Equal(new[] { server }, XDocument.Parse(XDocument.Load(Path.Combine(home, "BRAVAVO", "settings.xml")).Root.Element("KeyServers").Value).Root.Elements().Select(e => e.Value));

				// A second run reads the saved list: the first send finds no key for Bob, the Yes
				// and Download answers fetch it from the server, and the second send goes out.
				var output = Host("compose", bob, "Report", "Hello Bob", "click", "decVerifyMessage", "answer", "Yes", "answer", "Download", "answer", "OK", "send", "send");
				Assert.Contains("No public key was found for: " + bob, output);
				// Only the output before the last "> send" is searched, so the first send must
				// have been stopped.
				Assert.Contains("nothing sent", output.Substring(0, output.LastIndexOf("> send")));
				Assert.Contains("The message was sent encrypted.", output);
			}
		}

		[Fact]
		public void SendingWithoutTheMissingKeyKeepsTheMailAsWritten()
		{
			MakeKey(alice);
			string sent = Path.Combine(home, "sent.eml");
			// Answering No sends the mail without Bob's key, so the saved body is the text as
			// written.
			Assert.Equal("Hello Bob", Sent(Host("compose", bob, "Plain", "Hello Bob", "click", "decVerifyMessage", "answer", "No", "send", "save-sent", sent), sent).TextBody.Trim());
		}
	}
}
