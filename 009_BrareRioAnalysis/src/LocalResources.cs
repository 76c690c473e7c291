/*
 * A lazily created singleton that looks up strings in the assembly's
 * "BrareRio.Properties.Resources". It uses ResourceProvider's override culture, or the thread's
 * current UI culture when there is none.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace BrareRio.Analysis {
	public class LocalResources {
        private static LocalResources _instance;
        private ResourceManager _rm;
        private CultureInfo _culture = null;

        public static LocalResources Instance {
            get {
                if (_instance == null) {
                    _instance = new LocalResources();
                }
                return _instance;
            } 
        }

        private LocalResources() {
            _rm = new ResourceManager("BrareRio.Properties.Resources", Assembly.GetExecutingAssembly());
            _culture = ResourceProvider.getOverrideCulture(ResourceProvider.RevitAddin.RXA) ?? Thread.CurrentThread.CurrentUICulture;
        }

        /// <summary>
        /// Call this after the override or UI culture changes, since the constructor reads the
        /// culture only once.
        /// </summary>
        public void ReinitializeCulture() {
            _culture = ResourceProvider.getOverrideCulture(ResourceProvider.RevitAddin.RXA) ?? Thread.CurrentThread.CurrentUICulture;
        }

        /// <summary>
        /// Returns the resource name itself when the lookup returns null or throws, so a missing
        /// key shows up as its own name.
        /// </summary>
        public string GetString(string resname) {
            try {
                string resource = _rm == null ? resname : _rm.GetString(resname, _culture);
                return resource ?? resname;
            } catch (Exception) {

                return resname;
            }
        }
	}
}
