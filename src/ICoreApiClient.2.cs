using System.Threading.Tasks;
using System;
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    /// <summary>
    /// Root client for the membership service; each property exposes one resource client that
    /// shares this client's scope and query options.
    /// </summary>
    public interface ICoreApiClient
    {
        IPersonsClient Persons { get; }
        IRelationsClient Relations { get; }
        IConsentsClient Consents { get; }
        IAffiliationsClient Affiliations { get; }
        IRoleAssignmentsClient RoleAssignments { get; }
        IRolesClient Roles { get; }
        IOrgsClient Orgs { get; }
        IGroupsClient Groups { get; }
        ICountriesClient Countries { get; }

        /// <summary>
        /// Returns a client configured with the given scopes rather than altering the shared
        /// instance's defaults.
        /// </summary>
        ICoreApiClient UsingScope(params CoreApiScope[] scope);
        ICoreApiClient UsingQueryOptions(CoreApiQueryOptions opts);
        ICoreApiClient UsingQueryOptions(Action<CoreApiQueryOptions> opts);

        /// <summary>
        /// Completes with a flag instead of throwing, so callers must check the returned value.
        /// </summary>
        Task<bool> RefreshTestData();
    }
}
