using System;
using Newtonsoft.Json;

namespace BrivaTix.Core.Api.Client.Model
{
    public class Role
    {
        public Guid Uid { get; set; }
        public string Name { get; set; }
        public RoleScope Scope { get; set; }
    }

    /// <summary>
    /// Only the fields that are set are sent, so an update changes just those.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class RoleWrite
    {
        public string Name { get; set; }
        public RoleScope? Scope { get; set; }
    }
}
