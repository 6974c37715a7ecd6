// Stand-in for the licence library QlmLicenseLib and for its licence server. It always refuses:
// no key validates (GetStatus says Invalid); activation and release get the server's refusal as a
// result document that ParseResults reads as a failure, and the update check fails with it.
// It makes no key and accepts none; stored keys are kept in memory only.
using System;
using System.Xml.Linq;

namespace QlmLicenseLib
{
	public enum ReturnStatus { success, failure }
	public enum ELicenseType { None, Activation }
	public enum ELicenseStatus { None = 0, Invalid = 8 }
	public enum EStoreKeysTo { ERegistry }
	[Flags] public enum EStoreKeysOptions { useHardwareId = 1, autoUpdateHardwareId = 2 }

	public interface ILicenseInfo
	{
		string ComputerKey { get; }
		DateTime ServerDate { get; }
		string Email { get; }
		string FullName { get; }
		ReturnStatus Status { get; }
	}

	public class LicenseInfo : ILicenseInfo
	{
		public string ComputerKey { get; set; }
		public DateTime ServerDate { get; set; }
		public string Email { get; set; }
		public string FullName { get; set; }
		public ReturnStatus Status { get; set; } = ReturnStatus.failure;
	}

	public class QlmLicense
	{
		public const string Refusal = "The licence server refused the request: no licence can be granted.";
		/// <summary>
		/// These fields are static, so every QlmLicense in the process reads the keys last stored
		/// by any of them; StoreKeysLocation and StoreKeysOptions are never consulted, unlike the
		/// library, which stores keys where they say.
		/// </summary>
		static string storedKey, storedComputerKey;
		ELicenseStatus status;

		public string LogFile { get; set; }
		public string CommunicationEncryptionKey { get; set; }
		public string DefaultWebServiceUrl { get; set; }
		public EStoreKeysTo StoreKeysLocation { get; set; }
		public EStoreKeysOptions StoreKeysOptions { get; set; }
		public string PublicKey { get; set; }
		public string ProxyDomain { get; set; }
		public string ProxyUser { get; set; }
		public string ProxyPassword { get; set; }
		public bool UseProxyServer { get; set; }
		public int DaysLeft => 0;
		public ELicenseType LicenseType => ELicenseType.None;
		public int ProductID { get; private set; }

		/// <summary>
		/// Only productId is kept; the product name, version, GUID and persistence key are dropped.
		/// </summary>
		public void DefineProduct(int productId, string productName, int major, int minor, string productGuid, string persistenceKey)
		{
			ProductID = productId;
		}

		public string ValidateLicenseEx(string key, string computerId)
		{
			status = ELicenseStatus.Invalid;
			return Refusal;
		}

		public ELicenseStatus GetStatus() => status;

		public string ActivateLicense(string url, string activationKey, string computerId, string computerName, string qlmVersion, string userData1, ref string response)
		{
			return response = Refuse();
		}

		public string ReleaseLicense(string url, string activationKey, string computerId, ref string response)
		{
			return response = Refuse();
		}

		public string GetLatestVersion(string url, int productId, int major, int minor, ref string downloadUrl, ref string releaseNotes, ref string response)
		{
			response = Refuse();
			throw new InvalidOperationException(Refusal);
		}

		static string Refuse() => new XElement("result", new XAttribute("status", ReturnStatus.failure), Refusal).ToString();

		public bool ParseResults(string xml, ref ILicenseInfo info, ref string message)
		{
			XElement result = XElement.Parse(xml);
			LicenseInfo parsed = new LicenseInfo { Status = (ReturnStatus)Enum.Parse(typeof(ReturnStatus), (string)result.Attribute("status")) };
			info = parsed;
			message = result.Value;
			return parsed.Status == ReturnStatus.success;
		}

		public void StoreKeys(string activationKey, string computerKey)
		{
			storedKey = activationKey;
			storedComputerKey = computerKey;
		}

		public void ReadKeys(ref string activationKey, ref string computerKey)
		{
			activationKey = storedKey;
			computerKey = storedComputerKey;
		}

		public void DeleteKeys() => StoreKeys(null, null);
	}
}
