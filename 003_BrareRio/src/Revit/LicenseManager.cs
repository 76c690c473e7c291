/*
 * Decides whether a Revit add-in may run by combining a license record stored on the machine with
 * an entitlement check against the Autodesk App Store web service. checkAppStore first calls
 * checkOfflineLicense, which creates the record on first use or reads its online/offline flag. An
 * Online result leads to verifyOnlineEntitlement, which queries the service with the Revit login
 * user id and, without a user or on a non-OK status, falls back to verifyofflineEntitlement to
 * judge the stored record. The record is one line of six DES-encrypted Base64 fields under the
 * roaming application data folder; it is rewritten through write2LicFile and read through
 * readFromLicFile. A lock code built from the network interfaces ties the record to one machine.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Net.NetworkInformation;
using System.Web.Script.Serialization;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace BrareRio.Revit
{

	/// <summary>
	/// Shape of the JSON returned by the entitlement endpoint; JavaScriptSerializer fills the
	/// properties by name, and only IsValid is read here.
	/// </summary>
	internal class EntitlementResult
	{
		public string UserId { get; set; }
		public string AppId { get; set; }
		public bool IsValid { get; set; }
		public string Message { get; set; }
	}

	/// <summary>
	/// Manage License for the Revit Plugin.
	/// 
	/// </summary>
	public class LicenseManager
	{
		/// <summary>
		/// Every timestamp in the record is written and parsed with this exact format and the
		/// invariant culture, so changing it makes existing records fail TryParseExact, which the
		/// checks treat as expired or unreadable; hh with tt keeps AM and PM apart.
		/// </summary>
		private static readonly string s_timeFormat = "dd-MM-yyyy hh:mm:ss tt";
		/// <summary>
		/// Grace window set after a successful web check: expiry becomes now plus 5 days and 60
		/// seconds.
		/// </summary>
		private static readonly double s_days = 5;
		private static readonly double s_seconds = 60;
		/// <summary>
		/// HTTP request timeout in milliseconds, i.e. 50 seconds.
		/// </summary>
		private static readonly int s_timeOut = 50000;
		/// <summary>
		/// These bytes serve as both the DES key and the IV in encrypt and decrypt; DES takes
		/// exactly 8 bytes for each, and changing them makes every existing record unreadable.
		/// </summary>
		private static readonly byte[] s_keyBytes = ASCIIEncoding.ASCII.GetBytes ("CHANGEME");
		/// <summary>
		/// Leading part of the text that getLockCode encrypts.
		/// </summary>
		private static readonly short s_licVersion = 1;

		/// <summary>
		/// get the revit applicaiton, if it's not set, use current active one.
		/// </summary>
		private Autodesk.Revit.ApplicationServices.Application RevitApplication {
			get
			{
				// Falls back to the running add-in's UI application when the constructor without
				// an application was used.
				return m_application == null ? Application.Instance.RevitUIApplication.Application : m_application;
			}
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="appId">define one appid and keep it same for one app. e.g. common for all versions.</param>
		/// <param name="appName">app name</param>
		/// <param name="subDir">sub dir will be used by BrareRio folder. e.g. if this app will be used by differnt companies, used to store different licenses</param>
		public LicenseManager (string appId, string appName, string subDir = "")
		{
			m_appID = appId;
			m_appname = appName;
			// Lock code is captured once here; verifyofflineEntitlement compares the stored code
			// against this value.
			m_machineLockCode = getMachineLockCode ();

			// The file name is the encrypted app name, so each app name gets its own record;
			// Base64 can contain '/', which makeValidFileName replaces.
			string appName_encrypt = encrypt (m_appname, s_keyBytes);
			// subDir is appended with no separator, so subDir "X" gives a folder named BrareRioX,
			// not a subfolder.
			string csidFolder = Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData) + "\\BrareRio" + subDir + "\\";
			m_licFilePath = Path.Combine (csidFolder, makeValidFileName (appName_encrypt));
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="app">RevitApplication</param>
		/// <param name="appId">define one appid and keep it same for one app. e.g. common for all versions.</param>
		/// <param name="appName">app name</param>
		/// <param name="subDir">sub dir will be used by BrareRio folder. e.g. if this app will be used by differnt companies, used to store different licenses</param>
		public LicenseManager (Autodesk.Revit.ApplicationServices.Application app, string appId, string appName, string subDir = "")
		{
			// Same setup as the other constructor, but this application is the one getLoginUserId
			// asks for the signed-in user.
			m_application = app;
			m_appID = appId;
			m_appname = appName;
			m_machineLockCode = getMachineLockCode ();

			string appName_encrypt = encrypt (m_appname, s_keyBytes);
			string csidFolder = Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData) + "\\BrareRio" + subDir + "\\";
			m_licFilePath = Path.Combine (csidFolder, makeValidFileName (appName_encrypt));
		}

		public string AppName {
			get { return m_appname; }
		}

		/// <summary>
		/// Outcome of a license check; checkAppStore maps each value to a user message.
		/// </summary>
		public enum LicenseStatus
		{
			Success,
			Online,
			Offline,
			FileCreated,
			UnableReadfile,
			DifferentAppid,
			DifferentMachine,
			BackDate,
			ExpireOnline,
			ExpireOffline,
			NoEntitilement
		};

		/// <summary>
		/// check license.
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		public LicenseManager.LicenseStatus checkAppStore (ref string message)
		{
			// An Online result goes on to the web check, which may itself fall back to the stored
			// record; other results go straight to the message mapping.
			LicenseStatus result = checkOfflineLicense ();
			if (result == LicenseStatus.Online)
				result = verifyOnlineEntitlement ();
			else if (result == LicenseStatus.ExpireOffline)
				result = verifyofflineEntitlement (c_str_offline);

			ResourceProvider resourceProvider = ResourceProvider.create ("BrareRio.Properties.Resources", GetType ().Assembly);

			// Success leaves message as passed in; statuses without their own case, such as
			// UnableReadfile, DifferentAppid or BackDate, share the generic contact-publisher
			// text.
			switch (result)
			{
				case LicenseStatus.ExpireOnline:
					message = resourceProvider.GetString ("LIC_MSG_EXPIRE_ONLINE", "Sign in to Autodesk 360 to use the App.");
					break;
				case LicenseStatus.ExpireOffline:
					message = resourceProvider.GetString ("LIC_MSG_EXPIRE_OFFLINE", "License has expired.");
					break;
				case LicenseStatus.Offline:
					message = resourceProvider.GetString ("LIC_MSG_OFFLINE", "Unable to get Autodesk ID. Sign in to Autodesk 360.");
					break;
				case LicenseStatus.NoEntitilement:
					message = resourceProvider.GetString ("LIC_MSG_NO_ENTITLEMENT", "License was not found.");
					break;
				case LicenseStatus.DifferentMachine:
					message = resourceProvider.GetString ("LIC_MSG_DIFF_MACHINE", "The Physical Address of the machine has changed since last online session, sign in to Autodesk 360 to use the App.");
					break;
				case LicenseStatus.Success:
					break;
				default:
					message = resourceProvider.GetString ("LIC_MSG_EXPIRE_OTHER", "Unable to get the license, contact publisher.");
					break;
			}

			return result;
		}

		/// <summary>
		/// Replaces each run of characters that are invalid in file names with "_", and trailing
		/// dots as well, e.g. "a/b." becomes "a_b_"; if the pattern throws, the name is returned
		/// unchanged.
		/// </summary>
		private static string makeValidFileName (string name)
		{
			try
			{
				// remove any invalid character from the filename.
				string invalidChars = Regex.Escape (new string (Path.GetInvalidFileNameChars ()));
				string invalidRegStr = string.Format (@"([{0}]*\.+$)|([{0}]+)", invalidChars);
				return System.Text.RegularExpressions.Regex.Replace (name, invalidRegStr, "_");
			}
			catch
			{
				return name;
			}
		}

		/// <summary>
		/// Joins "NID:id NADDR:mac" for every network interface in enumeration order, so adding,
		/// removing or reordering adapters changes the code and later yields DifferentMachine; with
		/// no interfaces the result is empty.
		/// </summary>
		private static string getMachineLockCode ()
		{
			StringBuilder encodeCode = new StringBuilder ("");
			NetworkInterface[] netInterfaces = NetworkInterface.GetAllNetworkInterfaces ();
			if (netInterfaces != null)
				foreach (NetworkInterface netInterface in netInterfaces)
					encodeCode.Append (string.Format ("NID:{0} NADDR:{1}", netInterface.Id, netInterface.GetPhysicalAddress ().ToString ()));
			return encodeCode.ToString ();
		}

		/// <summary>
		/// encrypt
		/// </summary>
		/// <param name="originalString"></param>
		/// <param name="bytes"></param>
		/// <returns></returns>
		private static string encrypt (string originalString, byte[] bytes)
		{
			// Empty input throws too, so every field written to the record must be non-empty.
			if (String.IsNullOrEmpty (originalString))
			{
				throw new ArgumentNullException
					 ("The string which needs to be encrypted can not be null.");
			}
			using (DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider ())
			{
				cryptoProvider.IV = bytes;
				cryptoProvider.Key = bytes;
				using (MemoryStream memoryStream = new MemoryStream ())
				{
					using (CryptoStream cryptoStream = new CryptoStream (memoryStream, cryptoProvider.CreateEncryptor (bytes, bytes), CryptoStreamMode.Write))
					{
						using (StreamWriter writer = new StreamWriter (cryptoStream))
						{
							writer.Write (originalString);
							writer.Flush ();
							// FlushFinalBlock writes the padded last block before the buffer is
							// read; GetBuffer can be longer than the data, so only Length bytes
							// are encoded.
							cryptoStream.FlushFinalBlock ();
							writer.Flush ();
							return Convert.ToBase64String (memoryStream.GetBuffer (), 0, (int)memoryStream.Length);
						}
					}
				}
			}

		}

		/// <summary>
		/// decrypt
		/// </summary>
		/// <param name="cryptedString"></param>
		/// <param name="bytes"></param>
		/// <returns></returns>
		private static string decrypt (string cryptedString, byte[] bytes)
		{
			// Empty input, bad Base64 or a wrong key all throw; readFromLicFile catches these and
			// reports the record as unreadable.
			if (String.IsNullOrEmpty (cryptedString))
			{
				throw new ArgumentNullException
					 ("The string which needs to be decrypted can not be null.");
			}
			string result = "";
			using (DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider ())
			{
				using (MemoryStream memoryStream = new MemoryStream (Convert.FromBase64String (cryptedString)))
				{
					using (CryptoStream cryptoStream = new CryptoStream (memoryStream, cryptoProvider.CreateDecryptor (bytes, bytes), CryptoStreamMode.Read))
					{
						using (StreamReader reader = new StreamReader (cryptoStream))
						{
							result = reader.ReadToEnd ();
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// check offline license
		/// </summary>
		/// <returns></returns>
		private LicenseStatus checkOfflineLicense ()
		{

			string appid = encrypt (m_appID, s_keyBytes);

			// create the offline file if not there
			if (!File.Exists (m_licFilePath))
			{
				// First run writes an online record whose expiry is now, so there is no grace
				// period until a web check succeeds, and reports Online so the caller goes to that
				// check.
				string sExpiryTimeStamp = DateTime.Now.ToString (s_timeFormat, System.Globalization.CultureInfo.InvariantCulture);
				string sLastRunTimeStamp = DateTime.Now.ToString (s_timeFormat, System.Globalization.CultureInfo.InvariantCulture);
				string sLastonlineRunTimeStamp = DateTime.Now.ToString (s_timeFormat, System.Globalization.CultureInfo.InvariantCulture);
				write2LicFile (m_licFilePath, m_appID, m_machineLockCode, sExpiryTimeStamp, sLastRunTimeStamp, sLastRunTimeStamp, c_str_online);
				return LicenseStatus.Online;
			}


			//check conditions.
			string _appId = string.Empty;
			string _machineLockCode = string.Empty;
			string _sExpiryTimeStamp = string.Empty;
			string _sLastRunTimeStamp = string.Empty;
			string _storedLastOnLineRunTimeStamp = string.Empty;
			string _onLine = string.Empty;
			// A record that cannot be read stays UnableReadfile here, and checkAppStore then shows
			// the generic message without any web check.
			if (!readFromLicFile (m_licFilePath, ref _appId, ref _machineLockCode, ref _sExpiryTimeStamp, ref _sLastRunTimeStamp, ref _storedLastOnLineRunTimeStamp, ref _onLine))
				return LicenseStatus.UnableReadfile;

			// Only the type flag is looked at here: OffLine gives Offline, any other value Online;
			// app id, machine code and dates are checked in verifyofflineEntitlement.
			if (_onLine == c_str_offline)
				return LicenseStatus.Offline;

			return LicenseStatus.Online;
		}

		/// <summary>
		/// verify online entitlement
		/// </summary>
		/// <returns></returns>
		private LicenseStatus verifyOnlineEntitlement ()
		{
			// Called outside the try block, so any exception raised while getting the user id is
			// not caught in this method.
			string userid = getLoginUserId ();
			LicenseStatus returnResult = LicenseStatus.NoEntitilement;
			try
			{
				// No signed-in user: the stored record decides, as long as its online grace period
				// has not run out.
				if (String.IsNullOrWhiteSpace (userid))
					returnResult = verifyofflineEntitlement (c_str_online);
				else
				{
					// User id and app id are URL-escaped into the query of the checkentitlement
					// endpoint.
					String url = string.Format ("{0}/{1}?userid={2}&appid={3}", c_autodeskExchangeURL, c_checkEntitlementEndpoint, Uri.EscapeDataString (userid), Uri.EscapeDataString (m_appID));

					HttpWebRequest request = (HttpWebRequest)WebRequest.Create (url);
					request.Method = "GET";
					request.Timeout = s_timeOut;
					request.KeepAlive = false;

					// A network error or timeout thrown here ends in the empty catch below, and
					// the method returns NoEntitilement without consulting the stored record.
					HttpWebResponse response = request.GetResponse () as HttpWebResponse;
					StreamReader reader = new StreamReader (response.GetResponseStream ());
					if (reader == null)
					{
						response.Close ();
						return verifyofflineEntitlement (c_str_online);
					}

					// response failed.
					if (response.StatusCode != System.Net.HttpStatusCode.OK)
					{
						// A non-OK status that gets this far is logged and the stored record
						// decides.
						response.Close ();
						reader.Close ();

						Application.Instance.logCritical ("Unable to connect with Server: " + response.StatusCode.ToString () + "\n" + response.ResponseUri?.ToString ());
						return verifyofflineEntitlement (c_str_online);
					}

					string resultJson = reader.ReadToEnd ();
					// A malformed body makes deserialization throw into the catch, giving
					// NoEntitilement.
					EntitlementResult parsedEData = deserializeJson<EntitlementResult> (resultJson);
					response.Close ();
					reader.Close ();

					//parse response
					if (parsedEData.IsValid == true)
					{
						// success
						returnResult = LicenseStatus.Success;
						// Renews the window: a check at 10:00 on the 1st writes expiry 10:01 on
						// the 6th, and last run and last online both become now.
						string sExpiryTimeStamp = DateTime.Now.AddDays (s_days).AddSeconds (s_seconds).ToString (s_timeFormat, System.Globalization.CultureInfo.InvariantCulture);
						string sLastRunTimeStamp = DateTime.Now.ToString (s_timeFormat, System.Globalization.CultureInfo.InvariantCulture);
						string sLastonlineRunTimeStamp = DateTime.Now.ToString (s_timeFormat, System.Globalization.CultureInfo.InvariantCulture);

						string appid = encrypt (m_appID, s_keyBytes);
						write2LicFile (m_licFilePath, m_appID, m_machineLockCode, sExpiryTimeStamp, sLastRunTimeStamp, sLastonlineRunTimeStamp, c_str_online);
					}
					else
						returnResult = LicenseStatus.NoEntitilement;
				}
			}
			catch (Exception)
			{
			}
			return returnResult;
		}

		/// <summary>
		/// verify offline entitlement
		/// </summary>
		/// <param name="strLicType"></param>
		/// <returns></returns>
		private LicenseStatus verifyofflineEntitlement (string strLicType)
		{
			// Rules apply in order: readable record, same app id, same machine, clock not earlier
			// than the last run, then expiry for the record type; the first failing rule decides
			// the status.
			if (!File.Exists (m_licFilePath))
				return LicenseStatus.UnableReadfile;

			// parse licence
			string _appId = string.Empty;
			string _machineLockCode = string.Empty;
			string _sExpiryTimeStamp = string.Empty;
			string _sLastRunTimeStamp = string.Empty;
			string _storedLastOnLineRunTimeStamp = string.Empty;
			string _onLine = string.Empty;
			if (!readFromLicFile (m_licFilePath, ref _appId, ref _machineLockCode, ref _sExpiryTimeStamp, ref _sLastRunTimeStamp, ref _storedLastOnLineRunTimeStamp, ref _onLine))
				return LicenseStatus.UnableReadfile;

			if (_appId != m_appID)
				return LicenseStatus.DifferentAppid;

			if (_machineLockCode != m_machineLockCode)
				return LicenseStatus.DifferentMachine;

			DateTime now = DateTime.Now;
			DateTime lastRunTimeStamp = DateTime.Now;
			if (DateTime.TryParseExact (_sLastRunTimeStamp,
				 s_timeFormat, System.Globalization.CultureInfo.InvariantCulture,
				 System.Globalization.DateTimeStyles.None,
				 out lastRunTimeStamp))
			{
				// A clock earlier than the last recorded run gives BackDate; an unparsable
				// last-run time skips this rule.
				if (now < lastRunTimeStamp)
					return LicenseStatus.BackDate;
			}

			//online license
			if (_onLine == c_str_online)
			{
				DateTime expiryTimeStamp = DateTime.Now;

				if (DateTime.TryParseExact (_sExpiryTimeStamp,
				   s_timeFormat, System.Globalization.CultureInfo.InvariantCulture,
				   System.Globalization.DateTimeStyles.None,
				   out expiryTimeStamp))
				{
					// Online record: passing the expiry set by the last successful web check gives
					// ExpireOnline, and so does an unparsable expiry.
					if (now > expiryTimeStamp)
						return LicenseStatus.ExpireOnline;
				}
				else
					return LicenseStatus.ExpireOnline;

				DateTime storedLastOnLineRunTimeStamp = DateTime.Now;
				if (!DateTime.TryParseExact (_storedLastOnLineRunTimeStamp,
				   s_timeFormat, System.Globalization.CultureInfo.InvariantCulture,
				   System.Globalization.DateTimeStyles.None,
				   out storedLastOnLineRunTimeStamp))
				{
					// An unparsable last-online time counts as unreadable rather than expired.
					return LicenseStatus.UnableReadfile;
				}

				// update licence
				string expiryTimeString = expiryTimeStamp.ToString (s_timeFormat, System.Globalization.CultureInfo.InvariantCulture);
				string runTimeString = DateTime.Now.ToString (s_timeFormat, System.Globalization.CultureInfo.InvariantCulture);
				string LastonlineRunTimeString = storedLastOnLineRunTimeStamp.ToString (s_timeFormat, System.Globalization.CultureInfo.InvariantCulture);

				// Keeps expiry and last-online time and moves last run to now, so the next
				// BackDate check compares against this run.
				write2LicFile (m_licFilePath, m_appID, m_machineLockCode, expiryTimeString, runTimeString, LastonlineRunTimeString, c_str_online);
			}
			else
			{
				DateTime sExpiryTimeStamp = DateTime.Now;
				// check if app is in expired time span
				if (DateTime.TryParseExact (_sExpiryTimeStamp,
				   s_timeFormat, System.Globalization.CultureInfo.InvariantCulture,
				   System.Globalization.DateTimeStyles.None,
				   out sExpiryTimeStamp))
				{
					// Any type other than OnLine is handled as offline: passing the expiry, or an
					// unparsable one, gives ExpireOffline.
					if (now > sExpiryTimeStamp)
					   return LicenseStatus.ExpireOffline;
				}
				else
					return LicenseStatus.ExpireOffline;

				// update licence
				string expiryTimeString = sExpiryTimeStamp.ToString (s_timeFormat, System.Globalization.CultureInfo.InvariantCulture);
				string runTimeString = DateTime.Now.ToString (s_timeFormat, System.Globalization.CultureInfo.InvariantCulture);
				string LastonlineRunTimeString = DateTime.Now.ToString (s_timeFormat, System.Globalization.CultureInfo.InvariantCulture);

				// Keeps expiry, sets last run and last online to now, and writes the record back
				// as offline.
				write2LicFile (m_licFilePath, m_appID, m_machineLockCode, expiryTimeString, runTimeString, LastonlineRunTimeString, c_str_offline);
			}

			// Reached only when every rule passed and the record was rewritten.
			return LicenseStatus.Success;
		}

		/// <summary>
		/// get login user id
		/// </summary>
		/// <returns></returns>
		private string getLoginUserId ()
		{
			var app = RevitApplication;
			return app.LoginUserId;
		}

		/// <summary>
		/// deserialize Json string
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="json"></param>
		/// <returns></returns>
		private static T deserializeJson<T> (string json)
		{
			// Unknown JSON members are ignored and missing ones keep their defaults, so a missing
			// IsValid reads as false.
			var jsonString = new JavaScriptSerializer ().Deserialize<T> (json);
			return jsonString;
		}

		/// <summary>
		/// write to the license file
		/// </summary>
		/// <param name="licFilePath"></param>
		/// <param name="appId"></param>
		/// <param name="machineLockCode"></param>
		/// <param name="sExpiryTimeStamp"></param>
		/// <param name="sLastRunTimeStamp"></param>
		/// <param name="sLastonlineRunTimeStamp"></param>
		/// <param name="onLine"></param>
		private static void write2LicFile (string licFilePath,
				string appId,
				string machineLockCode,
				string sExpiryTimeStamp,
				string sLastRunTimeStamp,
				string sLastonlineRunTimeStamp,
				string onLine)
		{
			// Replaces the record with one line of fields in the order app id, machine code,
			// expiry, last run, last online, type, which readFromLicFile expects; any failure,
			// including an empty field making encrypt throw, is swallowed, which can leave the old
			// file deleted and no new one written.
			try
			{
				string dir = Path.GetDirectoryName (licFilePath);
				// Creates the folder the first time a record is written.
				if (!Directory.Exists (dir))
					Directory.CreateDirectory (dir);

				if (System.IO.File.Exists (licFilePath))
					System.IO.File.Delete (licFilePath);

				System.IO.StreamWriter writeLicFile = new System.IO.StreamWriter (licFilePath, false);
				writeLicFile.WriteLine (string.Format ("{0}\t{1}\t{2}\t{3}\t{4}\t{5}",
									encrypt (appId, s_keyBytes),
									encrypt (machineLockCode, s_keyBytes),
									encrypt (sExpiryTimeStamp, s_keyBytes),
									encrypt (sLastRunTimeStamp, s_keyBytes),
									encrypt (sLastonlineRunTimeStamp, s_keyBytes),
									encrypt (onLine, s_keyBytes)
									));
				writeLicFile.Close ();
			}
			catch
			{
			}
		}

		/// <summary>
		/// read from the license file
		/// </summary>
		/// <param name="licFilePath"></param>
		/// <param name="appId"></param>
		/// <param name="machineLockCode"></param>
		/// <param name="sExpiryTimeStamp"></param>
		/// <param name="sLastRunTimeStamp"></param>
		/// <param name="storedLastOnLineRunTimeStamp"></param>
		/// <returns></returns>
		private static bool readFromLicFile (string licFilePath, ref string appId, ref string machineLockCode, ref string sExpiryTimeStamp, ref string sLastRunTimeStamp, ref string storedLastOnLineRunTimeStamp, ref string onLine)
		{
			// Only the first line is used; a line without exactly six tab-separated fields, or any
			// read or decryption error, returns false with the ref values possibly partly filled,
			// while an empty file returns true with every value left as the caller set it.
			try
			{
				string sLine = String.Empty;
				using (System.IO.StreamReader licFile = new System.IO.StreamReader (licFilePath))
				{
					while (!licFile.EndOfStream)
					{
						sLine = licFile.ReadLine ();
						string[] assoc = sLine.Split ('\t');
						if (assoc.Length != 6)
						{
							licFile.Close ();
							return false;
						}
						appId = decrypt (assoc[0], s_keyBytes);
						machineLockCode = decrypt (assoc[1], s_keyBytes);
						sExpiryTimeStamp = decrypt (assoc[2], s_keyBytes);
						sLastRunTimeStamp = decrypt (assoc[3], s_keyBytes);
						storedLastOnLineRunTimeStamp = decrypt (assoc[4], s_keyBytes);
						onLine = decrypt (assoc[5], s_keyBytes);
						break;
					}
					licFile.Close ();
				}
				return true;
			}
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// get current license info.
		/// </summary>
		/// <returns></returns>
		[System.Security.SecurityCritical]
		public string getCurrentLicenseInfo ()
		{
			// check conditions.
			string _appId = string.Empty;
			string _machineLockCode = string.Empty;
			string _sExpiryTimeStamp = string.Empty;
			string _sLastRunTimeStamp = string.Empty;
			string _storedLastOnLineRunTimeStamp = string.Empty;
			string _onLine = string.Empty;
			// An unreadable record yields an empty string instead of a report.
			if (!readFromLicFile (m_licFilePath, ref _appId, ref _machineLockCode, ref _sExpiryTimeStamp, ref _sLastRunTimeStamp, ref _storedLastOnLineRunTimeStamp, ref _onLine))
				return string.Empty;

			StringBuilder sb = new StringBuilder ();
			sb.AppendFormat ("license file : {0} {1}", m_licFilePath, Environment.NewLine);
			sb.AppendFormat ("license type :  {0} {1}", _onLine, Environment.NewLine);
			sb.AppendFormat ("Last run date and time :  {0} {1}", _sLastRunTimeStamp, Environment.NewLine);
			// Offline records show only the expiry; online ones also show when the web service
			// last confirmed the entitlement.
			if (_onLine == c_str_offline)
				sb.AppendFormat ("Expiry date and time : {0} {1}", _sExpiryTimeStamp, Environment.NewLine);
			else
			{
				sb.AppendFormat ("Autodesk 360 contacted date and time : {0} {1}", _storedLastOnLineRunTimeStamp, Environment.NewLine);
				sb.AppendFormat ("Expiry date and time : {0} {1}", _sExpiryTimeStamp, Environment.NewLine);
			}
			return sb.ToString ();
		}

		/// <summary>
		/// Calls checkOfflineLicense, which creates the record on first use, then encrypts version,
		/// current time, machine code, app name and type joined by the separator held in c_str_sep,
		/// returning Base64 text.
		/// </summary>
		[System.Security.SecurityCritical]
		public string getLockCode ()
		{
			LicenseStatus result = checkOfflineLicense ();

			string lockCode = string.Empty;
			string timenow = DateTime.Now.ToString (s_timeFormat, System.Globalization.CultureInfo.InvariantCulture);

			if (result == LicenseStatus.Online)
				lockCode = encrypt (s_licVersion.ToString () + "sofi" + timenow + "sofi" + m_machineLockCode + "sofi" + m_appname + "sofiOnLine", s_keyBytes);
			else
				lockCode = encrypt (s_licVersion.ToString () + "sofi" + timenow + "sofi" + m_machineLockCode + "sofi" + m_appname + "sofiOffLine", s_keyBytes);

			return lockCode;
		}

		/// <summary>
		/// Compared with the stored app id and sent to the web service.
		/// </summary>
		private string m_appID;
		private string m_appname;

		private const string c_autodeskExchangeURL = "https://apps.autodesk.com";
		private const string c_autodeskAccountsURL = "https://accounts.autodesk.com";
		private const string c_checkEntitlementEndpoint = "webservices/checkentitlement";

		/// <summary>
		/// The record's type field holds one of these two values; checkOfflineLicense treats any
		/// value other than OffLine as online, while verifyofflineEntitlement treats any value
		/// other than OnLine as offline.
		/// </summary>
		private const string c_str_online = "OnLine";
		private const string c_str_offline = "OffLine";
		private const string c_str_sep = "sofi";

		private string m_machineLockCode;

		/// <summary>
		/// Path of the single record for this app name; every read and write in this class goes
		/// through it.
		/// </summary>
		private string m_licFilePath;


		/// <summary>
		/// Null when the constructor without an application was used.
		/// </summary>
		private Autodesk.Revit.ApplicationServices.Application m_application;
	}
}
