using System;
using Newtonsoft.Json;

namespace BrivaTix.Core.Api.Client.Model
{
    /// <summary>
    /// Person and Org are filled only when the query expands them.
    /// </summary>
    public class Affiliation
    {
        public Guid Uid { get; set; }
        public Guid PersonUid { get; set; }
        public Guid OrgUid { get; set; }
        public AffiliationType Type { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
        public Person Person { get; set; }
        public Org Org { get; set; }
    }

    /// <summary>
    /// Only the fields that are set are sent, so an update changes just those.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class AffiliationWrite
    {
        public Guid? PersonUid { get; set; }
        public Guid? OrgUid { get; set; }
        public AffiliationType? Type { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
    }
}
