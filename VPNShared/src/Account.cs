/*
 * Plan details of an account, stored by the Loadable base at the path getLoadPath returns
 * (account.jdat in the data directory); IsTrial is worked out from PlanCode and, being JsonIgnore,
 * is not written.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Info;
using VPNShared.Models;

namespace VPNShared
{
    public class Account : Loadable<Account>
    {
        public Account() : base()
        {
        }

        public string PlanName { get; set; }
        public string PlanCode { get; set; }
        public int DiscountPercentage { get; set; }
        public DateTime PlanExpires { get; set; }

        [JsonIgnore]
        public bool IsTrial
        {
            // The comparison is ordinal and case-sensitive, so a code of "Trial" does not count as
            // a trial.
            get { return PlanCode == PlanCodes.Trial; }
        }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "account.jdat");
        }
    }
}
