/*
 * Preshared keys and the certificate for the VPN protocols, kept in keys.jdat. CertificateFilePath
 * copies Certificate to a separate file for code that needs a path rather than text.
 */
using System.IO;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Info;

namespace VPNShared
{
    public class Keys : Loadable<Keys>
    {
        public Keys() : base()
        {
        }

        public string CiscoPresharedKey { get; set; }
        public string L2TPPresharedKey { get; set; }
        public string IKEv2PresharedKey { get; set; }
        public string Certificate { get; set; }

        /// <summary>
        /// A file holding the current Certificate (PEM), written on each read.
        /// </summary>
        [JsonIgnore]
        public string CertificateFilePath
        {
            get
            {
                var path = Path.Combine(AppInfo.DataDirectory, "vpn.crt");
                // A null Certificate gives an empty file. The file is overwritten on every read,
                // and any IO error is thrown from the getter.
                File.WriteAllText(path, Certificate ?? string.Empty);
                return path;
            }
        }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "keys.jdat");
        }
    }
}
