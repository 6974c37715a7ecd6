using BRAVAVO.Logic.PGP;
using log4net;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace BRAVAVO.Logic.Export 
{
	/// <summary>
	/// Serves as repository for all PGP keys imported during the session, i.e. since the start of the program until its close.
	/// </summary>
	public sealed class RAMKeyStore
	{
		static readonly ILog Log = LogManager.GetLogger(typeof(RAMKeyStore));

		private static volatile RAMKeyStore instance;
		private static object syncRoot = new Object();

		/// <summary>
		/// Both dictionaries stay null until the first key of their kind is imported.
		/// </summary>
		public Dictionary<string, PgpPublicKeyRing> _publicKeyRings;
		public Dictionary<string, PgpSecretKeyRing> _secretKeyRings;

		#region Construction

		private RAMKeyStore() { }

		public static RAMKeyStore Instance
		{
			get
			{
				// Double-checked locking with a volatile field ensures only one instance is ever
				// created when threads race.
				if (instance == null)
				{
					lock (syncRoot)
					{
						if (instance == null)
							instance = new RAMKeyStore();
					}
				}
				return instance;
			}
		}
		#endregion

		#region Properties
		public Dictionary<string, PgpPublicKeyRing> PublicKeyRings
		{
			get { return _publicKeyRings; }
			set { _publicKeyRings = value; }
		}
		public Dictionary<string, PgpSecretKeyRing> SecretKeyRings
		{
			get { return _secretKeyRings; }
			set { _secretKeyRings = value; }
		} 
		#endregion

		/// <summary>
		/// Imports keys from a key file
		/// </summary>
		/// <param name="fileName">key file name</param>
		public void ImportKeyRingFromFile(string fileName)
		{
			using (Stream inputStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
			{
				try 
				{ 
					// The first packet tag decides whether the next ring is read as a public ring
					// or a secret ring.
					PacketTag tag = new BcpgInputStream(PgpUtilities.GetDecoderStream(inputStream)).NextPacketTag();
					long ipos = 0;
					while(true)
					{ 
						if (tag == PacketTag.PublicKey)
						{
							// The stream is rewound to the ring's start because reading the tag
							// moved the position past it.
							inputStream.Position = ipos;
							PgpPublicKeyRing pkRing = new PgpPublicKeyRing(PgpUtilities.GetDecoderStream(inputStream));
							if (_publicKeyRings == null) _publicKeyRings = new Dictionary<string, PgpPublicKeyRing>();
							PgpPublicKey pk = pkRing.GetPublicKey();
							// Keys are stored under the master key ID in hexadecimal;
							// Dictionary.Add throws if the same key is imported twice.
							_publicKeyRings.Add(pk.KeyId.ToString("X"), pkRing);
						} 
						else if (tag == PacketTag.SecretKey) 
						{
							inputStream.Position = ipos;
							PgpSecretKeyRing skRing = new PgpSecretKeyRing(PgpUtilities.GetDecoderStream(inputStream));
							if (_secretKeyRings == null) _secretKeyRings = new Dictionary<string, PgpSecretKeyRing>();
							PgpSecretKey sk = skRing.GetSecretKey();
							_secretKeyRings.Add(sk.KeyId.ToString("X"), skRing);
						} 
						else
						{
							inputStream.Close();
							throw new ApplicationException(BRAVAVO.Res.Messages.msg_err_file_key_import_initial_tag_not_key_tag);
						}

						ipos = inputStream.Position;
						// Parsing stops once at most one byte is left, so a single trailing byte
						// such as a newline is not read as another packet.
						if (inputStream.Position >= inputStream.Length - 1) break;
						tag = new BcpgInputStream(PgpUtilities.GetDecoderStream(inputStream)).NextPacketTag();
					}
					inputStream.Close();
				}
				catch (Exception ex) when (!(ex is ApplicationException))
				{
					Log.Error("Error importing key from file.", ex);
					// Any parse or duplicate-key failure is logged and rethrown as one generic
					// import error; the not-a-key error above reaches the caller as it is.
					throw new ApplicationException(BRAVAVO.Res.Messages.msg_err_file_key_import);
				}
			}
		}

		/// <summary>
		/// Imports a key from clipboard
		/// </summary>
		/// <param name="owner">Window that owns the message boxes shown</param>
		public void ImportKeyRingFromClipboard(IWin32Window owner)
		{
			string data = Clipboard.GetText(TextDataFormat.Text);
			string message = null;
			if (ImportKeyRingFromString(data, ref message))
			{
				System.Windows.Forms.MessageBox.Show(owner, BRAVAVO.Res.Messages.msg_confirm_clipboard_key_import + "\r\n",
					BRAVAVO.Res.Messages.msg_success_title,
					System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
			}
			else
			{
				System.Windows.Forms.MessageBox.Show(owner, BRAVAVO.Res.Messages.msg_err_clipboard_key_import + "\r\n" + message,
					BRAVAVO.Res.Messages.msg_err_title,
					System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
			}
		}

		/// <summary>
		/// Imports a key from a string
		/// </summary>
		/// <param name="input">input string</param>
		/// <param name="message">message to be outputted</param>
		/// <returns></returns>
		public bool ImportKeyRingFromString(string input, ref string message)
		{
			MemoryStream inputStream = new MemoryStream();
			// The text is written in the StreamWriter's default UTF-8 encoding before being parsed
			// as PGP data.
			StreamWriter writer = new StreamWriter(inputStream);
			writer.Write(input);
			writer.Flush();
			inputStream.Position = 0;

			try
			{
				PacketTag tag = new BcpgInputStream(PgpUtilities.GetDecoderStream(inputStream)).NextPacketTag();
				long ipos = 0;
				while (true)
				{
					inputStream.Position = ipos;
					if (tag == PacketTag.PublicKey)
					{
						PgpPublicKeyRing pkRing = new PgpPublicKeyRing(PgpUtilities.GetDecoderStream(inputStream));
						PgpPublicKey pk = pkRing.GetPublicKey();
						if (_publicKeyRings == null) _publicKeyRings = new Dictionary<string, PgpPublicKeyRing>();
						_publicKeyRings.Add(pk.KeyId.ToString("X"), pkRing);
					}
					else if (tag == PacketTag.SecretKey)
					{
						PgpSecretKeyRing skRing = new PgpSecretKeyRing(PgpUtilities.GetDecoderStream(inputStream));
						PgpSecretKey sk = skRing.GetSecretKey();
						if (_secretKeyRings == null) _secretKeyRings = new Dictionary<string, PgpSecretKeyRing>();
						_secretKeyRings.Add(sk.KeyId.ToString("X"), skRing);
					}
					else
					{
						inputStream.Close();
						message = BRAVAVO.Res.Messages.msg_err_clipboard_key_import_initial_tag_not_key_tag;
						// Rings parsed before a non-key packet stay imported even though the method
						// returns false.
						return false;
					}

					ipos = inputStream.Position;
					if (inputStream.Position >= inputStream.Length - 1) break;
					tag = new BcpgInputStream(PgpUtilities.GetDecoderStream(inputStream)).NextPacketTag();
				}
				inputStream.Close();
				return true;
			}
			catch (Exception ex)
			{
				// A ring that cannot be read, or a key already imported, gives false and its
				// error text, as the not-a-key case does.
				message = ex.Message;
				return false;
			}
		}

	}
}
