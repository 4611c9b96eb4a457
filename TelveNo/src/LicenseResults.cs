/*
 * Plain models that Json.NET fills from the licensing response; the validation check reads only
 * license.expires.
 */
using System;
 namespace TelveNo
{
    public class LicenseService
    {
        public string service { get; set; }
        public string provider { get; set; }
        public string account { get; set; }
        public string accountalias { get; set; }
        public License license { get; set; }
        public _Links _links { get; set; }
    }
    public class License
    {
        public int count { get; set; }
        /// <summary>
        /// This is compared with DateTime.Now, and a value equal to it still counts as valid.
        /// </summary>
        public DateTime expires { get; set; }
        
    }

    public class _Links
    {
    }

}
