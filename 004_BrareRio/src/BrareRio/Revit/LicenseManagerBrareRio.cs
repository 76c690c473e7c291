using System;
using System.Runtime.ExceptionServices;
using System.Text;
using msclr.interop;
 

namespace BrareRio.Revit
{
	/// <summary>
	/// The license manager singleton of BrareRio
	/// </summary>
	/// 
	/// <seealso cref="System.IDisposable"/>
	/// 
	public partial class LicenseManagerBrareRio : IDisposable
	{
		private static LicenseManagerBrareRio _instance = null;
		private System.Text.StringBuilder _loginMessage = new System.Text.StringBuilder();
		private System.Text.StringBuilder _debugMessage = new System.Text.StringBuilder();

		private LicenseManagerBrareRio() { }

		/// <summary>
		/// An enumerator containing all possive license states
		/// </summary>
		public enum LicenseStatus
        {
            Success                 = 0,
            NoEntitilement          = 10,
            LICENSE_OK              = Success,
            LOGIN_OK                = Success,
            Ok                      = Success,
            VALID                   = Success,
        }

        /// <summary>
        /// The one and only instance of the license manager
        /// </summary>
        public static LicenseManagerBrareRio Instance {
            get {
                // Created lazily on first access; every later call returns this same instance.
                if (_instance == null)
                    _instance = new LicenseManagerBrareRio();
                return _instance;
            }
        }
        
        /// <summary>
		/// Log into the license manager given a license string.
		/// </summary>
		/// <param name="lic">
		/// The license string. 
		/// </param>
		/// <returns>
		/// A <see cref="LicenseManagerBrareRio.LicenseStatus">LicenseStatus</see> value.
		/// </returns>
		/// 
        public LicenseManagerBrareRio.LicenseStatus login(string lic, ref string message)
        {
            // Uses language 1 when the caller gives none.
            return login(lic, ref message, 1);
        }

        /// <summary>
        /// Try to log into the license manager given a license string and the user
        /// language.
        /// </summary>
        /// <param name="lic">
        /// The license string. 
        /// </param>
        /// <param name="lang">
        /// The language in which the license checkout procedure will
        /// create messages.
        /// </param>
        /// <returns>
        /// A <see cref="LicenseManagerBrareRio.LicenseStatus">LicenseStatus</see> value.
        /// </returns>
        /// 
        public LicenseManagerBrareRio.LicenseStatus tryLogin(string lic, ref string message, int lang)
        {
            // Stays NoEntitilement, with no native login attempt, when exist(lic) is false.
            LicenseManagerBrareRio.LicenseStatus status = LicenseManagerBrareRio.LicenseStatus.NoEntitilement;

            if (exist(lic))
                status = login(lic, ref message, lang);

            return status;
        }

        const int kELBENOR_CTRL_LICENSE_LM_MODE = 503;
        /// <summary>
        /// The LM and token modes are set as an exclusive pair: each setter turns its own mode on
        /// and the other off.
        /// </summary>
        public void setLicenseModeWibu()
        {
            NativeMethods.elbenor_put_ctrl(kELBENOR_CTRL_LICENSE_LM_MODE, 1);
            NativeMethods.elbenor_put_ctrl(kELBENOR_CTRL_LICENSE_TOKEN_MODE, 0);
        }

        const int kELBENOR_CTRL_LICENSE_TOKEN_MODE = 504;
        public void setLicenseModeToken()
        {
            NativeMethods.elbenor_put_ctrl(kELBENOR_CTRL_LICENSE_TOKEN_MODE, 1);
            NativeMethods.elbenor_put_ctrl(kELBENOR_CTRL_LICENSE_LM_MODE, 0);
        }

		public static bool StartLicenseUpdate()
		{
            // The native result is passed through unchanged.
            bool val = NativeMethods.ExecuteLicenseUpdate();
			return val;
		}

		/// <summary>
		/// Adds one line per call, so messages accumulate in the builder.
		/// </summary>
		public void AppendLoginMessage( string msg )
		{
			_loginMessage.AppendLine(msg);
		}
		public void AppendDebugMessage( string msg )
		{
			_debugMessage.AppendLine(msg);
		}
		public string DebugMessage
		{
			get
			{
				// Returns all text appended so far as one string, one line per appended message.
				return _debugMessage.ToString();
			}
		}

        [HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposeManagedResources)
        {
            // Explicit disposal and finalization both end in Release.
            if ( disposeManagedResources )
            {
                Release();
            }
            else
            {
                Release();
            }
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
