using System;
using Newtonsoft.Json;

namespace BrivaTix.Core.Api.Client.Model
{
    public class Org
    {
        public Guid Uid { get; set; }
        public string Name { get; set; }
        public OrgType Type { get; set; }
        public OrgActiveStatus ActiveStatus { get; set; }
    }

    /// <summary>
    /// Only the fields that are set are sent, so an update changes just those.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class OrgWrite
    {
        public string Name { get; set; }
        public OrgType? Type { get; set; }
        public OrgActiveStatus? ActiveStatus { get; set; }
    }
}
