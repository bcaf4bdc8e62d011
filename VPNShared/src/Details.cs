/*
 * User identity fields stored by Loadable in details.jdat. GetHardwareId creates the hardware id
 * the first time it finds none and saves it at once.
 */
using System;
using System.IO;
using Utilizr;
using Utilizr.Info;

namespace VPNShared
{
    public class Details : Loadable<Details>
    {
        public Details() : base()
        {
        }

        public string Name { get; set; }
        public string EmailAddress { get; set; }
        public string Username { get; set; }
        public string Id { get; set; }
        public string HardwareId { get; set; }

        /// <summary>
        /// Identifies this installation to the API; generated once and kept across log-outs.
        /// </summary>
        public string GetHardwareId()
        {
            // Null and empty both count as missing, so an empty stored id is replaced as well.
            if (string.IsNullOrEmpty(HardwareId))
            {
                // Format "N" gives 32 hex digits with no hyphens.
                HardwareId = Guid.NewGuid().ToString("N");
                // Saving straight away keeps the same id after a restart, even if nothing else
                // saves this instance.
                SaveInstance();
            }
            return HardwareId;
        }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "details.jdat");
        }
    }
}
