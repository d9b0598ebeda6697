using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace BrivaTix.Core.Api.Client
{
    /// <summary>
    /// Holds what ApiQueryRewriter found in a query and writes it as request parameters, named and
    /// escaped as CrudApiClient.FindAsync writes them.
    /// </summary>
    internal class ApiQueryBuilder
    {
        public List<string> Filters { get; } = new List<string>();
        public List<string> Sorts { get; } = new List<string>();
        public List<string> Fields { get; } = new List<string>();
        public List<string> Expands { get; } = new List<string>();

        /// <summary>
        /// Projected name to the source path it reads, e.g. "steps" to "length" for
        /// new { Steps = x.Length }.
        /// </summary>
        public Dictionary<string, string> Aliases { get; } = new Dictionary<string, string>();

        /// <summary>
        /// 0 leaves the parameter out.
        /// </summary>
        public int Limit { get; set; }
        public int Offset { get; set; }

        /// <summary>
        /// The compiled Select projection, applied to each record after it is fetched.
        /// </summary>
        public Delegate Selector { get; set; }
        public string AggregateFunction { get; set; }

        /// <summary>
        /// Several filters must all hold, so they are joined with _and.
        /// </summary>
        public string GetFilterString()
        {
            return Filters.Count switch
            {
                0 => "",
                1 => Filters[0],
                _ => "{\"_and\": [ " + string.Join(", ", Filters) + " ] }"
            };
        }

        public string ToRequestQuery()
        {
            var queryParams = new List<string>();
            var filter = GetFilterString();

            if (filter != "")
                queryParams.Add("filter=" + Uri.EscapeDataString(filter));

            if (Limit > 0)
                queryParams.Add($"limit={Limit}");

            // The service is asked for the source path of an alias, which the selector then reads.
            if (Fields.Count > 0)
                queryParams.Add("fields=" + Uri.EscapeDataString(string.Join(",", Fields.Select(f => Aliases.TryGetValue(f, out var path) ? path : f))));

            if (Offset > 0)
                queryParams.Add($"offset={Offset}");

            if (Sorts.Count > 0)
                queryParams.Add("sort=" + WebUtility.UrlEncode(string.Join(",", Sorts)));

            if (Expands.Count > 0)
                queryParams.Add("expand=" + Uri.EscapeDataString(string.Join(",", Expands)));

            if (!string.IsNullOrEmpty(AggregateFunction))
                queryParams.Add("aggregate=" + Uri.EscapeDataString(AggregateFunction));

            return queryParams.Count > 0 ? "?" + string.Join("&", queryParams) : "";
        }
    }
}
