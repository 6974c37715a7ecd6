/*
 * Keeps one process-wide set of OpenPGP public and secret key rings, indexed by key ID, and fills
 * it from a key-ring file or from text such as the clipboard. Both loaders walk the input ring by
 * ring: they peek at the next packet tag, rewind to where the ring starts and parse it whole. The
 * dictionaries stay null until the first ring of their kind is loaded or a set method replaces
 * them.
 */
using System;
using System.Collections.Generic;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Bcpg;
using log4net;
using System.Windows.Forms;
using System.IO;

namespace Support
{
    internal sealed class PgpKeyStore
    {
		#region Vars

		/// <summary>
		/// volatile makes the instance written inside the lock visible to threads that read it in
		/// the unlocked outer check.
		/// </summary>
		static volatile PgpKeyStore _instance;
		static readonly ILog _log = log4net.LogManager.GetLogger(typeof(PgpKeyStore));

		/// <summary>
		/// Keyed by KeyId in uppercase hex without padding, e.g. key ID 255 gives "FF"; a later
		/// ring with the same ID replaces the stored one.
		/// </summary>
		internal Dictionary<String, PgpPublicKeyRing> PublicKeyRings;
		internal Dictionary<String, PgpSecretKeyRing> SecretKeyRings;

		static object syncRoot = new Object();
		#endregion

		#region Constructors

		PgpKeyStore()
		{
		}

        #endregion

		#region Privates

		/// <summary>
		/// Double-checked locking: only callers that find no instance take the lock, and the second
		/// check stops two of them from each creating one.
		/// </summary>
		internal static PgpKeyStore GetInstance()
		{
			if (_instance == null)
			{
				lock (syncRoot)
				{
					if (_instance == null)
					{
						_instance = new PgpKeyStore();
					}
				}
			}

			return _instance;
		}

		#endregion

		#region Exported

		internal Dictionary<string, PgpPublicKeyRing> GetPublicKeyRings()
		{
			return PublicKeyRings;
		}

		internal void SetPublicKeyRings(Dictionary<string, PgpPublicKeyRing> value)
		{
			PublicKeyRings = value;
		}

		internal Dictionary<string, PgpSecretKeyRing> GetSecretKeyRings()
		{
			return SecretKeyRings;
		}

		internal void SetSecretKeyRings(Dictionary<string, PgpSecretKeyRing> value)
		{
			SecretKeyRings = value;
		}

		/// <summary>
		/// Reads every key ring in the file into the dictionaries. Any failure, including an
		/// unknown packet, is logged and rethrown as one ApplicationException; rings read before
		/// the failure stay stored.
		/// </summary>
		internal void LoadKeyRingFile(String fileName)
		{
			using (Stream inputStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
			{
				try
				{
					PacketTag tag;
					tag = new BcpgInputStream(PgpUtilities.GetDecoderStream(inputStream)).NextPacketTag();
					long oldPosition = 0;
					do
					{
						if (tag == PacketTag.PublicKey)
						{
							// Peeking at the tag consumed bytes, so the stream is rewound to where
							// this ring starts before it is parsed in full.
							inputStream.Position = oldPosition;
							PgpPublicKeyRing obj = new PgpPublicKeyRing(PgpUtilities.GetDecoderStream(inputStream));
							if (PublicKeyRings == null)
							{
								PublicKeyRings = new Dictionary<string, PgpPublicKeyRing>();
							}

							PgpPublicKey key = obj.GetPublicKey();
							// A ring whose key ID is already present replaces the one held.
							PublicKeyRings[key.KeyId.ToString(@"X")] = obj;
						}
						else if (tag == PacketTag.SecretKey)
						{
							inputStream.Position = oldPosition;
							PgpSecretKeyRing obj = new PgpSecretKeyRing(PgpUtilities.GetDecoderStream(inputStream));
							if (SecretKeyRings == null)
							{
								SecretKeyRings = new Dictionary<string, PgpSecretKeyRing>();
							}

							PgpSecretKey key = obj.GetSecretKey();
							SecretKeyRings[key.KeyId.ToString(@"X")] = obj;
						}
						else
						{
							inputStream.Close();
							throw new ApplicationException(StringResources.LocalizedText32());
						}

						oldPosition = inputStream.Position;
						// Stops once at most one byte is left, e.g. a trailing newline: with
						// Length 1000 the loop ends at Position 999.
						if (inputStream.Position >= (inputStream.Length - 1))
						{
							break;
						}

						tag = new BcpgInputStream(PgpUtilities.GetDecoderStream(inputStream)).NextPacketTag();

					} while (true);

					inputStream.Close();
				}
				catch (Exception ex)
				{
					_log.Error("pgpEncryption: Couldn't extract public/private keys from file ...", ex);
					throw new ApplicationException(StringResources.LocalizedText31());
				}
			}
		}
		
		/// <summary>
		/// Parsing the clipboard also stores any rings it contains, so the check imports keys as
		/// well as reporting on them.
		/// </summary>
		internal void ShowClipboardKeyCheck(IWin32Window parentWindow)
		{
			String clipperMessage = Clipboard.GetText(TextDataFormat.Text);
			String problem = null;

			bool success = this.TryParseKeyText(clipperMessage, ref problem);
			if (success)
			{
				MessageBox.Show(parentWindow, StringResources.LocalizedText18() + Environment.NewLine, StringResources.LocalizedText92(), MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			MessageBox.Show(parentWindow, StringResources.LocalizedText25() + Environment.NewLine + problem, StringResources.LocalizedText59(), MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Parses public and secret key rings from text into the dictionaries like LoadKeyRingFile,
		/// but reports an unknown packet by returning false with problem set instead of throwing;
		/// rings parsed before it stay stored.
		/// </summary>
		internal bool TryParseKeyText(String clipperMessage, ref String problem)
		{
			// StreamWriter(Stream) encodes as UTF-8 without a byte-order mark; the stream is
			// rewound before reading.
			MemoryStream inputStream = new MemoryStream();
			StreamWriter sw = new StreamWriter(inputStream);
			sw.Write(clipperMessage);
			sw.Flush();
			inputStream.Position = 0;

			PacketTag tag;
			tag = new BcpgInputStream(PgpUtilities.GetDecoderStream(inputStream)).NextPacketTag();
			long oldPosition = 0;
			do
			{
				inputStream.Position = oldPosition;
				if (tag == PacketTag.PublicKey)
				{
					PgpPublicKeyRing obj = new PgpPublicKeyRing(PgpUtilities.GetDecoderStream(inputStream));

					PgpPublicKey key = obj.GetPublicKey();
					if (PublicKeyRings == null)
					{
						PublicKeyRings = new Dictionary<string, PgpPublicKeyRing>();
					}
					PublicKeyRings[key.KeyId.ToString(@"X")] = obj;
				}
				else if (tag == PacketTag.SecretKey)
				{
					PgpSecretKeyRing obj = new PgpSecretKeyRing(PgpUtilities.GetDecoderStream(inputStream));
					PgpSecretKey key = obj.GetSecretKey();
					if (SecretKeyRings == null)
					{
						SecretKeyRings = new Dictionary<string, PgpSecretKeyRing>();
					}
					SecretKeyRings[key.KeyId.ToString(@"X")] = obj;
				}
				else
				{
					inputStream.Close();
					problem = StringResources.LocalizedText26();
					return false;
				}

				oldPosition = inputStream.Position;

				if (inputStream.Position >= inputStream.Length -1)
				{
					break;
				}

				tag = new BcpgInputStream(PgpUtilities.GetDecoderStream(inputStream)).NextPacketTag();

			} while (true);

			inputStream.Close();
			return true;
		}
		#endregion
	}
}
