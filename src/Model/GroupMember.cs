using System;
using Newtonsoft.Json;

namespace BrivaTix.Core.Api.Client.Model
{
    /// <summary>
    /// Person is filled only when the query expands it.
    /// </summary>
    public class GroupMember
    {
        public Guid Uid { get; set; }
        public Guid GroupUid { get; set; }
        public Guid PersonUid { get; set; }
        public Person Person { get; set; }
    }

    /// <summary>
    /// Only the fields that are set are sent, so an update changes just those.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class GroupMemberWrite
    {
        public Guid? GroupUid { get; set; }
        public Guid? PersonUid { get; set; }
    }
}
