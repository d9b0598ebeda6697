/*
 * A generic create, read, update and delete client for one API resource, built on
 * HttpApiClientBase and addressed by the UrlPrefix that each subclass supplies. Reads go either
 * through FindAsync, which turns a filter lambda or string plus paging, sorting, field and search
 * options into a query string, or through GetQueryable, whose ApiQueryable waits until it is
 * enumerated or fetched before it sends a request. Writes send TWrite payloads and map replies to
 * a Result of TRead, and single items are addressed by a URL-encoded uid placed after the prefix.
 */
using System;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using BrivaTix.Core.Api.Client.Model;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace BrivaTix.Core.Api.Client
{
    public abstract class CrudApiClient<TRead, TWrite> : HttpApiClientBase, ICrudClient<TRead, TWrite>
    {
        public abstract override string UrlPrefix { get; }

        public CrudApiClient()
            : base() { }

        /// <summary>
        /// Shares the other client's options object, auth provider and factory by reference, so a
        /// later UsingScope on either client changes both.
        /// </summary>
        public CrudApiClient(HttpApiClientBase client)
            : base(client._options, client._tokenProvider, client._clientFactory) { }

        public CrudApiClient(HttpApiClientOptions options, OAuthOptions oauth, IHttpClientFactory clientFactory)
            : base(options, oauth, clientFactory) {}

        internal CrudApiClient(HttpApiClientOptions options, IAuthHeaderProvider tokenProvider)
            : base(options, tokenProvider) {}

        public CrudApiClient(HttpApiClientOptions options, IAuthHeaderProvider tokenProvider, IHttpClientFactory clientFactory)
            : base(options, tokenProvider, clientFactory) { }


        public Task<Result<TRead>> GetAsync(string uid, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The slash is added here because GetAsync joins prefix and path directly; with prefix
            // "/events", uid "a b" becomes "/events/a+b" before the options parameter is appended.
            return base.GetAsync<Result<TRead>>("/" + WebUtility.UrlEncode(uid.ToString()), cancellationToken);
        }

        public Task<ResultList<TRead>> GetAllAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Uses an unfiltered queryable, so the request is whatever FetchAsync makes of the
            // root expression.
            return ApiQueryableExtensions.FetchAsync(GetQueryable(), cancellationToken);
        }

        public Task<ResultList<TRead>> FindAsync(Expression<Func<TRead, bool>> filter, int? limit = null, int? offset = null, string sort = null, string fields = null, string search = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            string queryString = "";
            if (filter != null)
            {

                // The lambda is turned into the API's filter text, and the string overload then
                // sends the actual request.
                var rewriter = new ApiQueryRewriter(filter, typeof(TRead));
                queryString = rewriter.GetQueryBuilder().GetFilterString();
            }

            return FindAsync(queryString, limit, offset, sort, fields, search, cancellationToken);
        }

        public Task<ResultList<TRead>> FindAsync(string filter = null, int? limit = null, int? offset = null, string sort = null, string fields = null, string search = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // parse all query parameters

            var queryParams = new List<string>();

            if (!string.IsNullOrEmpty(filter))
            {
                queryParams.Add("filter=" + Uri.EscapeDataString(filter));
            }

            // Limit and offset are sent only when greater than zero; null, zero and negative
            // values are left out, because comparing a null int? with 0 gives false.
            if (limit > 0)
            {
                queryParams.Add($"limit={limit}");
            }

            if (!string.IsNullOrEmpty(fields))
            {
                queryParams.Add("fields=" + Uri.EscapeDataString(fields));
            }

            if (offset > 0)
            {
                queryParams.Add($"offset={offset}");
            }

            // Filter and fields are escaped with Uri.EscapeDataString, while sort and search use
            // WebUtility.UrlEncode, which writes a space as + rather than %20.
            if (!string.IsNullOrEmpty(sort))
            {
                queryParams.Add("sort=" + WebUtility.UrlEncode(sort));
            }

            if (!string.IsNullOrEmpty(search))
            {
                queryParams.Add("search=" + WebUtility.UrlEncode(search));
            }

            // build query string

            string queryStr = "";

            if (queryParams.Count > 0)
            {
                // Joins the parameters with &, so a filter and a limit of 10 give
                // "?filter=...&limit=10"; with no parameters the path is empty and the request
                // goes to UrlPrefix alone.
                queryStr = "?" + queryParams.Aggregate((c, n) => c + "&" + n);
            }

            return base.GetAsync<ResultList<TRead>>(queryStr, cancellationToken);
        }

        internal ApiQueryProvider GetQueryProvider()
        {
            return new ApiQueryProvider(this, typeof(TRead), "");
        }

        public IQueryable<TRead> GetQueryable(Expression<Func<TRead, bool>> filter = null)
        {
            if (filter == null)
            {
                return new ApiQueryable<TRead>(GetQueryProvider());
            }
            else
            {
                // The standard Queryable.Where wraps the root constant, and the request waits
                // until the result is enumerated or executed.
                return new ApiQueryable<TRead>(GetQueryProvider()).Where(filter);
            }
        }

        public Task<Result<TRead>> CreateAsync(TWrite payload, CancellationToken cancellationToken = default(CancellationToken))
        {
            // An empty path makes PostAsync post to UrlPrefix + "/", and the null scope falls back
            // to the options' DefaultScope.
            return base.PostAsync<TWrite, Result<TRead>>("", payload, null, cancellationToken);
        }

        public Task<Result<TRead>> UpdateAsync(string uid, TWrite payload, CancellationToken cancellationToken = default(CancellationToken))
        {
            // No slash is added here because PatchAsync builds UrlPrefix + "/" + uid itself.
            return base.PatchAsync<TWrite, Result<TRead>>(WebUtility.UrlEncode(uid.ToString()), payload, null, cancellationToken);
        }

        public Task<Result<TRead>> RemoveAsync(string uid, CancellationToken cancellationToken = default(CancellationToken))
        {
            // TWrite only fills DeleteAsync's type argument; no request body is sent.
            return base.DeleteAsync<TWrite, Result<TRead>>(WebUtility.UrlEncode(uid.ToString()), null, cancellationToken);
        }
    }
}
