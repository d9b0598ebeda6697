using System;
using System.Threading.Tasks;
using BrivaTix.Core.Api.Client.Model;
using Xunit;

namespace BrivaTix.Core.Api.Client.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, so changes made against the shared emulator
    /// don't overlap with the job tests.
    /// </summary>
    [Collection("emulator")]
    public class EmulatorFailureTests
    {
        [Fact]
        public async Task AMissingRecordGivesTheStatusContentAndErrorCode()
        {
            // A random uid matches no org, so this must fail with 404 and the not-found code.
            var missing = await Assert.ThrowsAsync<ApiRequestException>(() => EmulatorFixture.NewClient().Orgs.GetAsync(Guid.NewGuid().ToString()));

            Assert.Equal(404, missing.StatusCode);
            Assert.Contains("\"error\"", missing.Content);
            Assert.Equal(ApiResponseErrorCode.NotFound, missing.Error.Code);
        }

        [Fact]
        public async Task AnInvalidFilterIsRefusedAsAnInvalidQuery()
        {
            // The filter text is cut off, so it is not valid JSON and must come back as a 400
            // invalid-query error.
            var refused = await Assert.ThrowsAsync<ApiRequestException>(() => EmulatorFixture.NewClient().Persons.FindAsync("{\"firstName\": "));

            Assert.Equal(400, refused.StatusCode);
            Assert.Equal(ApiResponseErrorCode.InvalidQuery, refused.Error.Code);
        }

        [Fact]
        public async Task ARefusedTokenGivesUnauthorizedException()
        {
            var options = EmulatorFixture.Options(clientId: "refused-token-test");
            // An empty secret makes the token request itself fail, before any API call is sent.
            options.ClientSecret = "";

            var refused = await Assert.ThrowsAsync<UnauthorizedException>(() => new CoreApiClient(options).Persons.GetAllAsync());

            // Checks that the token server's error description reaches the exception message.
            Assert.EndsWith("wrong secret.", refused.Message);
        }
    }
}
