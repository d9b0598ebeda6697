/*
 * Reads event metadata by reflection: each extension looks up a public static field, EventType or
 * MessageScopes, on the given type and returns its value, throwing when no such static field
 * exists. PersonUpdated declares both fields, so it works with either method.
 */
using BrivaTix.PubSub.Client;
using System;
using System.Reflection;

namespace BrivaTix.Core.Api.Client
{
    public static class PubSubExtensions
    {
        /// <summary>
        /// Get event type
        /// </summary>
        public static string GetEventType(this Type type)
        {
            FieldInfo f = type.GetField("EventType");
            // A const field counts as static here, so PersonUpdated's const EventType passes this
            // check.
            if (f != null && f.IsStatic)
            {
                // Static fields need no instance, hence null; a value that is not a string yields
                // null instead of an exception.
                return f.GetValue(null) as string;
            }

            throw new Exception(
                $"Event types must have a static field called \"EventType\" which returns the event type (topic name) string. {type.FullName} does not have this field and cannot be used as an Event type.");
        }

        /// <summary>
        /// Get message scopes
        /// </summary>
        public static string[] GetMessageScopes(this Type type)
        {
            FieldInfo f = type.GetField("MessageScopes");
            if (f != null && f.IsStatic)
            {
                // A value that is not a string array yields null rather than throwing.
                return f.GetValue(null) as string[];
            }

            throw new Exception(
                $"Event types must have a static field called \"MessageScopes\" which returns the scopes included in the message content. {type.FullName} does not have this field and cannot be used as an Event type.");
        }
    }

    /// <summary>
    /// PersonUpdated event message
    /// </summary>
    public class PersonUpdated : IEventMessageData
    {
        /// <summary>
        /// Message scopes
        /// </summary>
        public readonly static string[] MessageScopes = new string[]{};
        /// <summary>
        /// Event type
        /// </summary>
        public const string EventType = "no.bcc.api.person.updated";

        /// <summary>
        /// Gets or Sets Uid
        /// </summary>
        public Guid Uid { get; set; }

        /// <summary>
        /// PersonUpdated's MessageScopes is an empty array, so GetMessageScopes returns no scopes
        /// for it.
        /// </summary>
        public PersonUpdated() { }
    }
}
