/*
 * Runs a key server on a free loopback port and drives it through Client to check uploading,
 * searching and fetching PGP keys. xunit makes a new instance for each test, so each test gets its
 * own server and folder. Dispose disposes the server before deleting the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using EHKP;
using EShared;
using HkpServer;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Xunit;

namespace Security.Tests
{
	public class KeyServerClientTests : IDisposable
	{
		private readonly string _folder = TestKeys.TempFolder();
		private readonly string _host;
		private readonly KeyServer _server;

		public KeyServerClientTests()
		{
			int port = TestKeys.FreePort();
			_server = new KeyServer(port, _folder);
			_host = "http://127.0.0.1:" + port;
		}

		public void Dispose()
		{
			_server.Dispose();
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void UploadedKeyIsFoundByAddressAndKeyIdAndFetched()
		{
			var ring = TestKeys.MakePublicRing("Alice <alice@example.org>");
			string message = null;
			Assert.True(Client.UploadKeyToServer(_host, TestKeys.Armor(ring), ref message), message);

			var keyId = ring.GetPublicKey().KeyId.ToString("X16");
			var byAddress = Client.GetListOfKeys(_host, "alice@example.org");
			Assert.Single(byAddress.Keys);
			// Only the end of the listed key id is checked, so a listed id longer than the 16 hex
			// digits still passes.
			Assert.EndsWith(keyId, byAddress.Keys[0].Keyid);
			Assert.Contains("alice@example.org", byAddress.Keys[0].UIDsStr);
			// A "0x" prefix makes the same search by key id instead of by address.
			Assert.Single(Client.GetListOfKeys(_host, "0x" + keyId).Keys);

			// GetDecoderStream removes the ASCII armor from the fetched text, so it parses as a
			// key ring; comparing fingerprints shows the same key came back.
			var fetched = new PgpPublicKeyRing(PgpUtilities.GetDecoderStream(new MemoryStream(Encoding.ASCII.GetBytes(Client.GetKey(_host, keyId)))));
			Assert.Equal(ring.GetPublicKey().GetFingerprint(), fetched.GetPublicKey().GetFingerprint());
		}

		[Fact]
		public void SearchForUnknownAddressIsPublicKeyNotFound()
		{
			Assert.Throws<PublicKeyNotFoundException>(() => Client.GetListOfKeys(_host, "nobody@example.org"));
		}

		[Fact]
		public void IndexWithNoKeyLinesListsNoKeys()
		{
			// An index that has only its info line gives an empty key list rather than an error.
			Assert.Empty(ServerKeyIndex.Parse("info:1:0\n").SelectableKeys);
		}
	}
}
