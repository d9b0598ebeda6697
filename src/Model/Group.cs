using System;
using Newtonsoft.Json;

namespace BrivaTix.Core.Api.Client.Model
{
    public class Group
    {
        public Guid Uid { get; set; }
        public string Name { get; set; }
        public GroupType Type { get; set; }
        public Guid? OrgUid { get; set; }
    }

    /// <summary>
    /// Only the fields that are set are sent, so an update changes just those.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class GroupWrite
    {
        public string Name { get; set; }
        public GroupType? Type { get; set; }
        public Guid? OrgUid { get; set; }
    }
}
