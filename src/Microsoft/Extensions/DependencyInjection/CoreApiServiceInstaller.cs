/*
 * Registers the client with dependency injection. It adds the default HTTP client factory and a
 * transient ICoreApiClient built from the given options. It then adds a transient registration for
 * each resource interface, which reads the matching property of a newly resolved ICoreApiClient.
 */
using System.Net.Http;
using BrivaTix.Core.Api.Client;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class CoreApiServiceInstaller
    {
        public static IServiceCollection ConfigureCoreApiClient(this IServiceCollection services, CoreApiOptions options)
        {
            services.AddHttpClient();

            // Transient, so each resolution builds a new CoreApiClient with its own HTTP client;
            // every one of them reuses the same captured options object.
            services.AddTransient<ICoreApiClient>(x => 
            {
                var httpClientFactory = x.GetRequiredService<IHttpClientFactory>();
                return new CoreApiClient(options, httpClientFactory);
            });

            // Each of these resolves a separate ICoreApiClient, so IPersonsClient and IOrgsClient
            // injected together do not share scope or query settings set through UsingScope or
            // UsingQueryOptions.
            services.AddTransient<IPersonsClient>(x => x.GetRequiredService<ICoreApiClient>().Persons);
            services.AddTransient<ICountriesClient>(x => x.GetRequiredService<ICoreApiClient>().Countries);
            services.AddTransient<IRelationsClient>(x => x.GetRequiredService<ICoreApiClient>().Relations);
            services.AddTransient<IAffiliationsClient>(x => x.GetRequiredService<ICoreApiClient>().Affiliations);
            services.AddTransient<IConsentsClient>(x => x.GetRequiredService<ICoreApiClient>().Consents);
            services.AddTransient<IOrgsClient>(x => x.GetRequiredService<ICoreApiClient>().Orgs);
            services.AddTransient<IRolesClient>(x => x.GetRequiredService<ICoreApiClient>().Roles);
            services.AddTransient<IRoleAssignmentsClient>(x => x.GetRequiredService<ICoreApiClient>().RoleAssignments);
            services.AddTransient<IGroupsClient>(x => x.GetRequiredService<ICoreApiClient>().Groups);

            return services;
        }
    }
}
