// Members of LicenseManagerBrareRio that its callers use and the first commit lacks: written from the callers.
// The login goes to the native licence service (dongle / licence server); the licence check stays in force.
using System;
using System.Runtime.InteropServices;

namespace BrareRio.Revit
{
	public partial class LicenseManagerBrareRio
	{
		/// <summary>How licences are looked up.</summary>
		public enum LicenseMode
		{
			LM = 0,
			Modify = 1,
			Basic = 2,
			LM_SOFIDES = 3,
		}

		/// <summary>Type of the licence held after a login.</summary>
		public enum LicenseTypeEnum
		{
			None = 0,
		}

		private LicenseMode _licenseMode = LicenseMode.LM;
		private LicenseTypeEnum _licenseType = LicenseTypeEnum.None;

		public void setLicenseMode(LicenseMode mode)
		{
			_licenseMode = mode;
		}

		public LicenseMode getLicenseMode()
		{
			return _licenseMode;
		}

		public LicenseTypeEnum getLicenseType()
		{
			return _licenseType;
		}

		public LicenseManagerBrareRio.LicenseStatus login(string lic)
		{
			string message = string.Empty;
			return login(lic, ref message);
		}

		/// <summary>
		/// Logs into the first of the licences named in lic (alternatives separated by ';') that the
		/// licence service grants. On refusal message tells which licences were refused and why.
		/// </summary>
		public unsafe LicenseManagerBrareRio.LicenseStatus login(string lic, ref string message, int lang)
		{
			_loginMessage.Clear();
			int code = (int)LicenseStatus.NoEntitilement;
			foreach (string name in licenceNames(lic))
			{
				IntPtr text = Marshal.StringToHGlobalAnsi(name);
				try
				{
					code = NativeMethods.elbenor_hl_login((sbyte*)text);
				}
				finally
				{
					Marshal.FreeHGlobal(text);
				}
				if (code == (int)LicenseStatus.Success)
				{
					AppendDebugMessage("Licence '" + name + "' granted.");
					return LicenseStatus.Success;
				}
				AppendDebugMessage("Licence '" + name + "' refused, code " + code + ".");
			}
			_licenseType = LicenseTypeEnum.None;
			string login = _loginMessage.ToString().Trim();
			message = "No entitlement for licence '" + lic + "'" + (login.Length > 0 ? ": " + login : ".");
			return LicenseStatus.NoEntitilement;
		}

		/// <summary>True when the licence service knows one of the licences named in lic.</summary>
		public unsafe bool exist(string lic)
		{
			foreach (string name in licenceNames(lic))
			{
				IntPtr text = Marshal.StringToHGlobalAnsi(name);
				try
				{
					if (NativeMethods.elbenor_hl_exist((sbyte*)text) != 0)
						return true;
				}
				finally
				{
					Marshal.FreeHGlobal(text);
				}
			}
			return false;
		}

		/// <summary>Commands that need no licence: both licence modes (LM and token) are switched off; no login is made.</summary>
		public void freeAccess()
		{
			NativeMethods.elbenor_put_ctrl(kELBENOR_CTRL_LICENSE_LM_MODE, 0);
			NativeMethods.elbenor_put_ctrl(kELBENOR_CTRL_LICENSE_TOKEN_MODE, 0);
		}

		/// <summary>Releases every licence held.</summary>
		public unsafe void Release()
		{
			NativeMethods.elbenor_hl_logout(null);
			_licenseType = LicenseTypeEnum.None;
		}

		/// <summary>Releases the licences of the session (at application closing).</summary>
		public static void logout()
		{
			Instance.Release();
		}

		private static string[] licenceNames(string lic)
		{
			if (lic == null)
				throw new ArgumentNullException(nameof(lic));
			return lic.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
