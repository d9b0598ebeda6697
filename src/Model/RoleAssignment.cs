using System;
using Newtonsoft.Json;

namespace BrivaTix.Core.Api.Client.Model
{
    public class RoleAssignment
    {
        public Guid Uid { get; set; }
        public Guid PersonUid { get; set; }
        public Guid RoleUid { get; set; }
        public Guid? OrgUid { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
    }

    /// <summary>
    /// Only the fields that are set are sent, so an update changes just those.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class RoleAssignmentWrite
    {
        public Guid? PersonUid { get; set; }
        public Guid? RoleUid { get; set; }
        public Guid? OrgUid { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
    }
}
