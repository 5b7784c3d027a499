/*
 * Weather alert response shapes: each alert carries a title, description, severity, affected
 * regions, issue and expiry times and a link.
 */
using System;

namespace JalvaTro.Data.Models.Diary
{
    public class GetAlertsForecastAlert
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Severity { get; set; }
        /// <summary>
        /// An alert can name several regions.
        /// </summary>
        public string[] Regions { get; set; }
        public DateTime IssuedAt { get; set; }
        public DateTime Expires { get; set; }
        public string Uri { get; set; }
    }

    public class GetAlertsResponse
    {
        public GetAlertsForecastAlert[] Items { get; set; }
    }
}
