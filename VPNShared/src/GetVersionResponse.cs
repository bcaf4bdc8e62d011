/*
 * Holds one VersionItem per release stream and picks one by name.
 */
using System;
using Newtonsoft.Json;

namespace VPNShared
{
    public class GetVersionResponse
    {
        public GetVersionResponse()
        {
        }

        public VersionItem live { get; set; }

        public VersionItem beta { get; set; }

        /// <summary>
        /// Binds the JSON key internal, a C# keyword, to the dev property.
        /// </summary>
        [JsonProperty(PropertyName = "internal")]
        public VersionItem dev { get; set; }

        public VersionItem ppi { get; set; }

        public VersionItem GetItemByReleaseStream(string releaseStream)
        {
            // Lower-cases the name first, so "BETA" returns beta; internal and dev both give dev,
            // unknown names give live, and a null name throws.
            switch (releaseStream.ToLower())
			{
                case "live":
                    return this.live;

                case "beta":
                    return this.beta;

                case "internal":
                case "dev":
                    return this.dev;

                case "ppi":
                    return this.ppi;

                default:
                    return this.live;
            }
        }
    }
}
