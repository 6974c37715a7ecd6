/*
 * Talks to a key server over HTTP: it posts a key, searches the server's index and fetches a
 * single key, and turns the line-based search reply into objects. Each public call first passes
 * the host name through ConvertDeclaredHostNameToUsable, then appends a path and query built from
 * StringTable values. A search reply goes to ServerKeyIndex.Parse, which splits it into lines and
 * sends each line to ServerKeyInfo.Parse or ServerUserId.Parse according to its prefix, attaching
 * user-id lines to the most recent key line. SelectableKeys later wraps each parsed key in a
 * SelectableServerKeyInfo by copying its properties, and the search stamps each wrapper with the
 * host it used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Web;
using EShared;
using log4net;
using Resources;

namespace EHKP
{
	/// <summary>
	/// Static HTTP helpers with no instance state; the only shared state they touch is the
	/// process-wide ServicePointManager settings changed by GetListOfKeys.
	/// </summary>
	public class Client
	{
		#region Properties

		private static readonly ILog Log = LogManager.GetLogger(typeof(Client));

		#endregion

		#region Public

		/// <summary>
		/// Returns true only when the response status description equals StringAt4. message
		/// receives the raw body, a summary of the JSON reply, or the exception text. Any exception
		/// is logged and turned into false rather than thrown, including the WebException that
		/// GetResponse raises for error statuses.
		/// </summary>
		public static bool UploadKeyToServer(string hostName, string key, ref string message)
		{
            hostName = ConvertDeclaredHostNameToUsable(hostName);

			WebRequest webRequest = null;
			var result = false;
			WebResponse webResponse = null;
            try
			{
				webRequest = WebRequest.Create(hostName + StringTable.StringAt0());
				webRequest.Method = StringTable.StringAt1();

				// The key is URL-encoded before string.Format inserts it, so characters such as &
				// or = in the key are escaped instead of being sent as they are.
				string postData = string.Format(StringTable.StringAt2(), HttpUtility.UrlEncode(key));
				// ContentLength is taken from this byte array's length, not the string's length,
				// because a UTF-8 character outside ASCII takes more than one byte.
				var byteArray = Encoding.UTF8.GetBytes(postData);
				// Set the ContentType property of the WebRequest.
				webRequest.ContentType = StringTable.StringAt3();
				// Set the ContentLength property of the WebRequest.
				webRequest.ContentLength = byteArray.Length;

				// Get the request stream.
				using (var dataStream = webRequest.GetRequestStream())
				{
					// Write the data to the request stream.
					dataStream.Write(byteArray, 0, byteArray.Length);
					dataStream.Close();
				}

				// Get the response.
				webResponse = webRequest.GetResponse();
				// This is checked before the body is read, and the body is still read and reported
				// in message whether or not the check matched.
				result = ((HttpWebResponse)webResponse).StatusDescription == StringTable.StringAt4();
				using (var dataStream = webResponse.GetResponseStream())
				{
					StreamReader sr  = new StreamReader(dataStream);
					var response = sr.ReadToEnd();
                    // The body is treated as JSON only when the content type equals StringAt5
                    // exactly; a type that carries extra parameters falls through to the raw-text
                    // branch.
                    if (webResponse.ContentType == StringTable.StringAt5())
                    {
                        var uploadKeyResponse = JsonSerializer.Deserialize<UploadKeyResponse>(response);
                        message = uploadKeyResponse.ToString();
                    }
                    else
                        message = response;
                    sr.Close();
				}
				return result;
			}
			catch (Exception ex)
			{
                Log.Error(StringTable.StringAt6(), ex);
				message = string.Format(StringTable.StringAt7(), ex.Message);
				return false;
			}
			finally
			{
				// Runs on both success and failure, so the response is disposed even when reading
				// or deserializing the body throws.
				if (webResponse != null)
				{
					webResponse.Dispose();
					webResponse = null;
				}
			}
		}

		/// <summary>
		/// Searches the server and returns the parsed index, or null when the reply has no header
		/// line and no key line. A WebException becomes a PublicKeyNotFoundException carrying its
		/// message; any other failure, including a parse error, becomes an ApplicationException
		/// that wraps the cause.
		/// </summary>
		public static ServerKeyIndex GetListOfKeys(string hostName, string search)
        {
            hostName = ConvertDeclaredHostNameToUsable(hostName);

            // These settings are static, so they also apply to every later request in the process,
            // including those made by UploadKeyToServer and GetKey.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol =
            SecurityProtocolType.Tls12;
            try
            {
                var webRequest =
                    WebRequest.Create(hostName + string.Format(StringTable.StringAt8(),
                        StringTable.StringAt9(), HttpUtility.UrlEncode(search)));
                webRequest.Method = StringTable.StringAt10();
                var objResponse = webRequest.GetResponse();
                var result = ((HttpWebResponse) objResponse).StatusDescription == StringTable.StringAt4();

                var sr = new StreamReader(objResponse.GetResponseStream());
                var response = sr.ReadToEnd();

                sr.Close();

                var result1 = ServerKeyIndex.Parse(response);
                // Reading SelectableKeys builds the wrappers at this point, and Host is set only
                // on the wrappers, not on the objects in Keys; the ?. skips this step when Parse
                // returned null.
                result1?.SelectableKeys.InnerList.ForEach(p => p.Host = hostName);

                return result1;
            }
            catch (WebException ex)
            {
                Log.Error(StringTable.StringAt11(), ex);
                throw new PublicKeyNotFoundException(ex.Message, null);
            }
            catch (Exception ex)
            {
                Log.Error(StringTable.StringAt11(), ex);
                throw new ApplicationException(StringTable.StringAt12(), ex);
            }
        }

		/// <summary>
		/// Returns the response body for keyId unchanged. WebRequest errors, including the
		/// WebException that GetResponse raises for error statuses, propagate to the caller.
		/// </summary>
		public static string GetKey(string hostName, string keyId)
        {
            hostName = ConvertDeclaredHostNameToUsable(hostName);

			var webRequest =
				WebRequest.Create(hostName + string.Format(StringTable.StringAt13(),
					StringTable.StringAt14(), HttpUtility.UrlEncode(keyId)));
			webRequest.Method = StringTable.StringAt10();
			var objResponse = webRequest.GetResponse();
			var result = ((HttpWebResponse)objResponse).StatusDescription == StringTable.StringAt4();

			var sr = new StreamReader(objResponse.GetResponseStream());
			var response = sr.ReadToEnd();

			sr.Close();
            return response;
        }

		#endregion


		/// <summary>
		/// When the name starts with StringAt15, compared ignoring case, the whole name is
		/// lower-cased, not just its prefix, and every occurrence of StringAt15 is replaced with
		/// StringAt16. Otherwise the name comes back unchanged. A null name throws at StartsWith.
		/// </summary>
		private static string ConvertDeclaredHostNameToUsable(string hostName)
		{
			if (hostName.StartsWith(StringTable.StringAt15(),
				StringComparison.InvariantCultureIgnoreCase))
				return hostName.ToLower().Replace(StringTable.StringAt15(),
					StringTable.StringAt16());
			return hostName;
		}
	}

    /// <summary>
    /// The property names are lowercase because the default JsonSerializer options match JSON names
    /// case-sensitively; a differently cased name in the reply would leave its array null.
    /// </summary>
    public class UploadKeyResponse
    {
        public string[] inserted { get; set; }
        public string[] updated { get; set; }
        public string[] ignored { get; set; }

        /// <summary>
        /// Adds one line for each non-empty array, listing its entries joined by StringAt18 between
        /// StringAt17 and a suffix specific to that array. When all three arrays are null or empty
        /// it returns an empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            if (inserted != null && inserted.Length > 0)
                result.AppendLine(StringTable.StringAt17() + string.Join(StringTable.StringAt18(), inserted) + StringTable.StringAt19());
            if (updated != null && updated.Length > 0)
                result.AppendLine(StringTable.StringAt17() + string.Join(StringTable.StringAt18(), updated) + StringTable.StringAt20());
            if (ignored != null && ignored.Length > 0)
                result.AppendLine(StringTable.StringAt17() + string.Join(StringTable.StringAt18(), ignored) + StringTable.StringAt21());
            // Adds a final line only when nothing was inserted or updated but something was
            // ignored. For example, inserted empty, updated null and two ignored ids give the
            // ignored line followed by this one.
            if ((inserted == null || inserted.Length <= 0) && (updated == null || updated.Length <= 0) &&
                (ignored != null && ignored.Length > 0))
                result.AppendLine(StringTable.StringAt22());
            return result.ToString();
        }
    }

    public class ServerKeyIndex
    {
        public string Version { get; set; }

        public int Count { get; set; }

        public List<ServerKeyInfo> Keys { get; set; }

        /// <summary>
        /// Cache of wrappers over Keys; null means the next read of SelectableKeys rebuilds it.
        /// </summary>
        private BindingListImpl<SelectableServerKeyInfo> _selectableKeys;

        public BindingListImpl<SelectableServerKeyInfo> SelectableKeys
        {
            get
            {
                // The wrappers are built from Keys once, on the first read, so Keys must be
                // non-null by then. Later changes to Keys are not reflected until Apend clears the
                // cache.
                if (_selectableKeys == null)
                {
                    _selectableKeys = new BindingListImpl<SelectableServerKeyInfo>();
                    foreach (var serverKeyInfo in Keys)
                    {
                        _selectableKeys.Add(SelectableServerKeyInfo.Wrap(serverKeyInfo));
                    }
                }

                return _selectableKeys;
            }
        }

        /// <summary>
        /// Returns null when no line starts with StringAt25 or StringAt29. A header line builds a
        /// new index from its version and count groups, replacing any index built so far. Key lines
        /// are added to the current index, and each user-id line is attached to the latest key
        /// line, so one must come before it.
        /// </summary>
        public static ServerKeyIndex Parse(string response)
        {
            var separators = new[] {StringTable.StringAt23()};
            var keyLines = response.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            // Getting only one piece means the first separator did not split the reply, so the
            // reply is split again on StringAt24. For example, three lines separated only by
            // StringAt24 give one piece on the first split and three on the retry.
            if (keyLines.Length == 1)
            {
                separators = new[] {StringTable.StringAt24()};
                keyLines = response.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            }

            ServerKeyIndex result = null;
            ServerKeyInfo skiCurrent = null;
            foreach (var keyLine in keyLines)
            {
                if (keyLine.StartsWith(StringTable.StringAt25()))
                {
                    var grp = new Regex(StringTable.StringAt26());
                    var match = grp.Match(keyLine);
                    // int.Parse throws on an empty or non-numeric count group, and GetListOfKeys
                    // reports that as an ApplicationException.
                    result = new ServerKeyIndex(match.Groups[StringTable.StringAt27()].Value, int.Parse(match.Groups[StringTable.StringAt28()].Value));
                }
                else if (keyLine.StartsWith(StringTable.StringAt29()))
                {
                    // A key line that comes before any header still yields an index, with Version
                    // null and Count 0.
                    if (result == null) result = new ServerKeyIndex();
                    skiCurrent = ServerKeyInfo.Parse(keyLine);
                    if (result.Keys == null) result.Keys = new List<ServerKeyInfo>();

                    result.Keys.Add(skiCurrent);
                }
                else if (keyLine.StartsWith(StringTable.StringAt30()))
                {
                    if (skiCurrent.UIDs == null)
                        skiCurrent.UIDs = new List<ServerUserId>();
                    skiCurrent.UIDs.Add(ServerUserId.Parse(keyLine));
                }
            }

            return result;
        }

        public ServerKeyIndex(string version, int count)
        {
            Version = version;
            Count = count;
            Keys = new List<ServerKeyInfo>();
        }

        public ServerKeyIndex(){}

        /// <summary>
        /// Adds the other index's count and its key objects to this one; the ServerKeyInfo objects
        /// are shared, not copied. This index's Keys must be non-null.
        /// </summary>
        public void Apend(ServerKeyIndex ski)
        {
            Count += ski.Count;
            Keys.AddRange(ski.Keys);
            // Clearing the cache makes the next SelectableKeys read build fresh wrappers for all
            // keys, so Selected and Host values set on the old wrappers are not kept.
            _selectableKeys = null;
        }
    }

    public class ServerKeyInfo
    {
	    #region Public Properties

        public string Host { get; set; }

        public string Keyid { get; set; }

        public string Algo { get; set; }

        public int Keylen { get; set; }

        public DateTime? Creationdate { get; set; }

        public DateTime? Expirationdate { get; set; }

        public string Flags { get; set; }

        /// <summary>
        /// Empty when there are no user ids; otherwise the UID strings are joined by
        /// FormatUtility.StringListToCsv.
        /// </summary>
        public string UIDsStr => UIDs == null || UIDs.Count <= 0
            ? string.Empty
            : FormatUtility.StringListToCsv(UIDs.Select(c => c.UID).ToList());

        public List<ServerUserId> UIDs { get; set; }


        #endregion

        #region Constructors

        public ServerKeyInfo() { }

        public ServerKeyInfo(string keyid, string algo, int keylen, DateTime? creationdate, DateTime? expirationdate, string flags)
        {
            Keyid = keyid;
            Algo = algo;
            Keylen = keylen;
            Creationdate = creationdate;
            Expirationdate = expirationdate;
            Flags = flags;
        }

        public ServerKeyInfo(string keyid, string algo, int keylen, DateTime? creationdate, DateTime? expirationdate, string flags, List<ServerUserId> uiDs)
			: this(keyid, algo, keylen, creationdate, expirationdate, flags)
        {
            UIDs = uiDs;
        }

        #endregion

        #region Parsing

        /// <summary>
        /// Fields come from named regex groups. A line that does not match leaves the groups empty,
        /// and int.Parse then throws on the algorithm or length group. PGPHelper turns the
        /// algorithm number into text.
        /// </summary>
        public static ServerKeyInfo Parse(string keyLine)
        {
            var grp = new Regex(StringTable.StringAt31());
            var match = grp.Match(keyLine);
            var keyid = match.Groups[StringTable.StringAt32()].Value;
            var algo = PGPHelper.PublicKeyAlgorithmToString(int.Parse(match.Groups[StringTable.StringAt33()].Value));
            var keylen = int.Parse(match.Groups[StringTable.StringAt34()].Value);
            // An empty group means the date is absent. Otherwise the value counts seconds added to
            // midnight at the start of 1970, giving a DateTimeKind of Unspecified, so a value of
            // 86400 lands exactly one day later.
            DateTime? creationdate = string.IsNullOrEmpty(match.Groups[StringTable.StringAt35()].Value)
                ? null
                : (DateTime?)new DateTime(1970, 1, 1).AddSeconds(long.Parse(match.Groups[StringTable.StringAt35()].Value));
            DateTime? expirationdate = string.IsNullOrEmpty(match.Groups[StringTable.StringAt36()].Value)
                ? null
                : (DateTime?)new DateTime(1970, 1, 1).AddSeconds(long.Parse(match.Groups[StringTable.StringAt36()].Value));
            // Flags are upper-cased here, whereas ServerUserId.Parse keeps their original case.
            var flags = match.Groups[StringTable.StringAt37()].Value.ToUpper();
            return new ServerKeyInfo(keyid, algo, keylen, creationdate, expirationdate, flags);
        }

        #endregion
    }

    public class SelectableServerKeyInfo : ServerKeyInfo
    {
        public bool Selected { get; set; }

        /// <summary>
        /// Creates a wrapper with Selected false and uses reflection to copy each public instance
        /// property of the source's runtime type whose target property is writable. Reference
        /// values such as the UIDs list are assigned, not cloned, so the wrapper and the source
        /// share them.
        /// </summary>
        public static SelectableServerKeyInfo Wrap(ServerKeyInfo ski)
        {
            var ski1 = ski.GetType();
            var ski2 = typeof(SelectableServerKeyInfo);
            var propertyInfos1 = ski1.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            var result = new SelectableServerKeyInfo();
            foreach (var propertyInfo1 in propertyInfos1)
            {
                var propertyInfo = ski2.GetProperty(propertyInfo1.Name, BindingFlags.Public | BindingFlags.Instance);
                // UIDsStr has no setter and is skipped here; its value still follows from the
                // copied UIDs.
                if (!propertyInfo.CanWrite) continue;
                var value = propertyInfo1.GetValue(ski);
                propertyInfo.SetValue(result, value);
            }

            return result;
        }
    }

    public class ServerUserId
    {
        public string UID { get; set; }

        public DateTime? CreationDate { get; set; }

        public DateTime? ExpirationDate { get; set; }

        public string Flags { get; set; }

        public ServerUserId(string uid, DateTime? creationDate, DateTime? expirationDate, string flags)
        {
            UID = uid;
            CreationDate = creationDate;
            ExpirationDate = expirationDate;
            Flags = flags;
        }

        public ServerUserId(){}

        /// <summary>
        /// Works like ServerKeyInfo.Parse, except that the UID text comes from the group named
        /// StringAt30 and the date groups use the same seconds-from-1970 rule.
        /// </summary>
        public static ServerUserId Parse(string uidLine)
        {
            var grp = new Regex(StringTable.StringAt38());
            var match = grp.Match(uidLine);
            var uid = match.Groups[StringTable.StringAt30()].Value;
            DateTime? creationdate = string.IsNullOrEmpty(match.Groups[StringTable.StringAt35()].Value)
                ? null
                : (DateTime?)new DateTime(1970, 1, 1).AddSeconds(long.Parse(match.Groups[StringTable.StringAt35()].Value));
            DateTime? expirationdate = string.IsNullOrEmpty(match.Groups[StringTable.StringAt36()].Value)
                ? null
                : (DateTime?)new DateTime(1970, 1, 1).AddSeconds(long.Parse(match.Groups[StringTable.StringAt36()].Value));
            return new ServerUserId(uid, creationdate, expirationdate, match.Groups[StringTable.StringAt37()].Value);
        }
    }
}
