/*
 * Helpers for the tests: a throwaway RSA public key ring and its armored text, a free TCP port,
 * and a fresh folder under the test home.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace Security.Tests
{
	static class TestKeys
	{
		public static PgpPublicKeyRing MakePublicRing(string userId)
		{
			var generator = new RsaKeyPairGenerator();
			// Public exponent 65537 with 1024-bit keys and certainty 12, small enough to generate
			// quickly in tests.
			generator.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(0x10001), new SecureRandom(), 1024, 12));
			var pair = new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, generator.GenerateKeyPair(), DateTime.UtcNow);
			// The secret key is sealed with AES-256 under "pass", but only the public ring is
			// returned.
			var ringGenerator = new PgpKeyRingGenerator(PgpSignature.PositiveCertification, pair, userId,
				SymmetricKeyAlgorithmTag.Aes256, "pass".ToCharArray(), true, null, null, new SecureRandom());
			return ringGenerator.GeneratePublicKeyRing();
		}

		public static string Armor(PgpPublicKeyRing ring)
		{
			var output = new MemoryStream();
			// Disposing the armored stream writes its footer, so the footer must be written before
			// the bytes are read.
			using (var armored = new ArmoredOutputStream(output)) ring.Encode(armored);
			return Encoding.ASCII.GetString(output.ToArray());
		}

		public static int FreePort()
		{
			// Port 0 lets the system pick a free port. The listener is stopped so the key server
			// can bind that port.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public static string TempFolder()
		{
			// Being under TestHome.Path, the folder is removed along with the home.
			var path = Path.Combine(TestHome.Path, "security-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
