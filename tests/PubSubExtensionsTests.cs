using System;
using Xunit;

namespace BrivaTix.Core.Api.Client.Tests
{
    public class PubSubExtensionsTests
    {
        [Fact]
        public void EventMetadataIsReadFromTheTypesStaticFields()
        {
            Assert.Equal(PersonUpdated.EventType, typeof(PersonUpdated).GetEventType());
            Assert.Same(PersonUpdated.MessageScopes, typeof(PersonUpdated).GetMessageScopes());
            // typeof(string) has neither static field, so both lookups are expected to throw a
            // plain Exception.
            Assert.Throws<Exception>(() => typeof(string).GetEventType());
            Assert.Throws<Exception>(() => typeof(string).GetMessageScopes());
        }
    }
}
