/*
 * Contract for the combined client: one property for each resource client, plus chainable setters
 * for scope and query options that return the same client. It also declares an async call that
 * reports test-data refresh success as a bool.
 */
using BrivaTix.Core.Api.Client.Model;
using System;
using System.Threading.Tasks;

namespace BrivaTix.Core.Api.Client
{
    public interface ICoreApiClient
    {
        IPersonsClient Persons { get; }
        ICountriesClient Countries { get; }
        IRelationsClient Relations { get; }
        IAffiliationsClient Affiliations { get; }
        IOrgsClient Orgs { get; }
        IConsentsClient Consents { get; }
        IRolesClient Roles { get; }
        IRoleAssignmentsClient RoleAssignments { get; }
        IGroupsClient Groups { get; }

        /// <summary>
        /// The settings apply to every resource client reached through the same instance.
        /// </summary>
        ICoreApiClient UsingScope(params CoreApiScope[] scope);
        ICoreApiClient UsingQueryOptions(CoreApiQueryOptions opts);
        ICoreApiClient UsingQueryOptions(Action<CoreApiQueryOptions> opts);
        Task<bool> RefreshTestData();
    }
}
