using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace BrivaTix.Core.Api.Client.Tests
{
    /// <summary>
    /// Runs the Core API emulator in-process, where CoreApiEnvironment.Emulator points, for the
    /// tests of the "emulator" collection, which run one at a time.
    /// </summary>
    public class EmulatorFixture : IDisposable
    {
        public WebApplication App { get; } = CoreApiEmulator.Emulator.Start();

        public void Dispose() => App.StopAsync().GetAwaiter().GetResult();

        /// <summary>
        /// Every read and write scope of CoreApiScope.
        /// </summary>
        public static readonly CoreApiScope[] AllScopes = typeof(CoreApiScope).GetFields()
            .Where(f => f.IsStatic && f.FieldType == typeof(CoreApiScope))
            .Select(f => (CoreApiScope)f.GetValue(null)).ToArray();

        public static CoreApiOptions Options(string clientId = "emulator-tests", IEnumerable<CoreApiScope> scopes = null) => new CoreApiOptions
        {
            Environment = CoreApiEnvironment.Emulator,
            ClientId = clientId,
            ClientSecret = "secret",
            Scopes = scopes ?? AllScopes
        };

        /// <summary>
        /// A client as a user builds one, for the Emulator environment.
        /// </summary>
        public static CoreApiClient NewClient() => new CoreApiClient(Options());
    }

    [CollectionDefinition("emulator")]
    public class EmulatorCollection : ICollectionFixture<EmulatorFixture>
    {
    }
}
