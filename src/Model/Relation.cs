/*
 * Relation links an origin and a target by their uids, with a type, a grant in each direction and
 * an optional validity period. RelationWrite holds the settable fields for a create or update.
 */
using System;
using Newtonsoft.Json;

namespace BrivaTix.Core.Api.Client.Model
{
    public class Relation
    {
        public Guid Uid { get; set; }
        public Guid OriginUid { get; set; }
        public Guid TargetUid { get; set; }
        public RelationType Type { get; set; }
        public GrantType GrantToOrigin { get; set; }
        public GrantType GrantToTarget { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
    }

    /// <summary>
    /// Only the fields that are set are sent, so an update changes just those.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class RelationWrite
    {
        public Guid? OriginUid { get; set; }
        public Guid? TargetUid { get; set; }
        public RelationType? Type { get; set; }
        /// <summary>
        /// Nullable, unlike in Relation, so an unset grant is omitted instead of sent as the enum's
        /// default value.
        /// </summary>
        public GrantType? GrantToOrigin { get; set; }
        public GrantType? GrantToTarget { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
    }
}
