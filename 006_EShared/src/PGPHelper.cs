/*
 * Turns OpenPGP numeric codes for public-key algorithms and signature types into display names;
 * each method is a plain switch with a fallback for any code it does not list.
 */
namespace EShared {
	public static class PGPHelper {
		// Algorithm and signature type numbers as RFC 4880 gives them.
		public static string PublicKeyAlgorithmToString(int algorithm) {
			switch (algorithm) {
				case 1: return "RSA";
				case 2: return "RSA (encrypt only)";
				case 3: return "RSA (sign only)";
				case 16: return "ElGamal";
				case 17: return "DSA";
				case 18: return "ECDH";
				case 19: return "ECDSA";
				case 20: return "ElGamal (encrypt or sign)";
				case 22: return "EdDSA";
				// An unlisted code such as 21 gives "Unknown (21)".
				default: return "Unknown (" + algorithm + ")";
			}
		}

		/// <summary>
		/// The cases are written in hex, but the fallback prints the number in decimal: 0x41 gives
		/// "Unknown (65)".
		/// </summary>
		public static string SignatureTypeToString(int signatureType) {
			switch (signatureType) {
				case 0x00: return "Binary document";
				case 0x01: return "Text document";
				case 0x02: return "Standalone";
				case 0x10: return "Generic certification";
				case 0x11: return "Persona certification";
				case 0x12: return "Casual certification";
				case 0x13: return "Positive certification";
				case 0x18: return "Subkey binding";
				case 0x19: return "Primary key binding";
				case 0x1F: return "Direct key";
				case 0x20: return "Key revocation";
				case 0x28: return "Subkey revocation";
				case 0x30: return "Certification revocation";
				case 0x40: return "Timestamp";
				case 0x50: return "Third-party confirmation";
				default: return "Unknown (" + signatureType + ")";
			}
		}
	}
}
