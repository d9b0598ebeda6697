/*
 * Runs LINQ queries over API documents by turning each expression tree into a request URL and
 * fetching the results through the HTTP client. CreateQuery wraps expressions in ApiQueryable<T>,
 * and Execute blocks on ExecuteAsync. ExecuteAsync rewrites the expression into an ApiQueryBuilder
 * and then branches on the requested result shape: Result<>, ResultList<> or anything else. List
 * results go to PerformBatchedQuery, which pages through the API in chunks of at most
 * MAX_QUERY_LIMIT. Whenever the builder carries a Selector, the raw documents are fetched first
 * and the projection is applied locally.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace BrivaTix.Core.Api.Client
{
    internal class ApiQueryProvider : IQueryProvider
    {
        public const int MAX_NESTING_LEVEL = 5;
        private const int MAX_QUERY_LIMIT = 1000;

        private readonly object _queryBuilderLock = new object();
        private readonly HttpApiClientBase _apiClient;
        private readonly Type _documentType;
        private readonly string _urlPrefix;

        public ApiQueryProvider(HttpApiClientBase apiClient, Type documentType, string urlPrefix = "")
        {
            if (apiClient == null)
                throw new ArgumentNullException("apiClient");

            _apiClient = apiClient;
            _documentType = documentType;
            _urlPrefix = urlPrefix;
        }

        public IQueryable CreateQuery(Expression expression)
        {
            Type elementType = TypeHelper.GetElementType(expression.Type);
            try
            {
                // The element type is only known at runtime, so the generic queryable is built
                // through reflection.
                return (IQueryable)Activator.CreateInstance(typeof(ApiQueryable<>).MakeGenericType(elementType), new object[] { this, expression });
            }
            catch (TargetInvocationException tie)
            {
                // Rethrows the constructor's own exception, so callers do not get the reflection
                // wrapper.
                throw tie.InnerException;
            }
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new ApiQueryable<TElement>(this, expression);
        }

        public object Execute(Expression expression)
        {
            return Execute<object>(expression);
        }

        public TResult Execute<TResult>(Expression expression)
        {
            // Runs the async path on the thread pool and blocks until it finishes, so the awaits
            // inside do not resume on the caller's synchronization context.
            return Task.Run(() => ExecuteAsync<TResult>(expression)).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public async Task<TResult> ExecuteAsync<TResult>(Expression expression, CancellationToken cancellationToken = default(CancellationToken))
        {
                var rewriter = new ApiQueryRewriter(expression, _documentType, typeof(TResult));
                ApiQueryBuilder queryBuilder = rewriter.GetQueryBuilder();
                // The prefix is prepended as is, so an empty prefix leaves the builder's query
                // string unchanged.
                string url = _urlPrefix + queryBuilder.ToRequestQuery();

                // A non-generic TResult, such as a document, a scalar or object, goes to the last
                // branch.
                if (typeof(TResult).IsGenericType && typeof(TResult).GetGenericTypeDefinition() == typeof(Result<>))
                {
                    if (queryBuilder.Selector == null)
                        // return result as is
                        return await _apiClient.GetAsync<TResult>(url, cancellationToken);
                    else
                    {
                        var resultType = typeof(Result<>).MakeGenericType(_documentType);
                        // Selects the GetAsync overload that has one type parameter and takes
                        // (string, CancellationToken), then closes it over Result of the document
                        // type. The server returns whole documents, and the selector reshapes them
                        // afterwards.
                        var method = _apiClient.GetType().GetMethod("GetAsync", 1, new Type[] { typeof(string), typeof(CancellationToken) }).MakeGenericMethod(resultType);
                        var task = (Task)method.Invoke(_apiClient, new object[] { url, cancellationToken });
                        await task;
                        // The task's result type is only known at runtime, so its Result is read
                        // by reflection.
                        var result = task.GetType().GetProperty("Result").GetValue(task) as Result;
                        var data = queryBuilder.Selector.DynamicInvoke(new object[] { result.GetData() });
                        // Wraps the projected data in a new TResult through its constructor that
                        // takes the data.
                        return (TResult)Activator.CreateInstance(typeof(TResult), new object[] { data });
                    }
                }
                else if (typeof(TResult).IsGenericType && typeof(TResult).GetGenericTypeDefinition() == typeof(ResultList<>))
                {
                    // Perform batched query
                    return await PerformBatchedQuery<TResult>(queryBuilder, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    if (queryBuilder.Selector == null)
                        // return result as is
                        return await _apiClient.GetAsync<TResult>(url, cancellationToken).ConfigureAwait(false);
                    else
                    {
                        var method = _apiClient.GetType().GetMethod("GetAsync", 1, new Type[] { typeof(string), typeof(CancellationToken) }).MakeGenericMethod(_documentType);
                        var task = (Task)method.Invoke(_apiClient, new object[] { url, cancellationToken });
                        await task;
                        var resultValue = task.GetType().GetProperty("Result").GetValue(task);
                        var data = queryBuilder.Selector.DynamicInvoke(new object[] { resultValue });
                        // A null projection becomes default(TResult) rather than failing the cast.
                        return data == null ? default(TResult) : (TResult)data;
                    }
                }
        }

        public async Task<TResult> PerformBatchedQuery<TResult>(ApiQueryBuilder queryBuilder, CancellationToken cancellationToken = default(CancellationToken))
        {
                // With a selector, each batch is fetched as raw documents and projected only after
                // all batches are merged.
                bool transformResults = queryBuilder.Selector != null;
                int originalLimit = queryBuilder.Limit;
                int originalOffset = queryBuilder.Offset;
                int totalRequested = 0;

                // Projected items no longer match TResult's element type, so they are gathered in
                // a ResultList<object> until the end.
                ResultList mergedResult = transformResults
                    ? new ResultList<object>()
                    : Activator.CreateInstance(typeof(TResult)) as ResultList;

                long count;
                do
                {
                    int batchSize = MAX_QUERY_LIMIT;
                    // Each batch is capped at 1000, and the last batch shrinks to whatever remains
                    // of the limit. For example, Limit 2500 gives batches of 1000, 1000 and 500. A
                    // limit of 0 or less always asks for 1000.
                    if ((originalLimit > 0) && (originalLimit - totalRequested < MAX_QUERY_LIMIT))
                        batchSize = originalLimit - totalRequested;

                    // This overwrites the caller's builder, which keeps the last batch's Limit and
                    // Offset after the loop.
                    queryBuilder.Limit = batchSize;
                    queryBuilder.Offset = originalOffset + totalRequested;
                    string url = _urlPrefix + queryBuilder.ToRequestQuery();

                    ResultList batchResult = null;

                    if (transformResults)
                    {
                        var resultType = typeof(ResultList<>).MakeGenericType(_documentType);
                        var method = _apiClient.GetType().GetMethod("GetAsync", 1, new Type[] { typeof(string), typeof(CancellationToken) }).MakeGenericMethod(resultType);
                        var task = (Task)method.Invoke(_apiClient, new object[] { url, cancellationToken });
                        await task;

                        batchResult = task.GetType().GetProperty("Result").GetValue(task) as ResultList;
                    }
                    else
                    {
                        // Execute the query against the API
                        batchResult = await _apiClient.GetAsync<TResult>(url, cancellationToken) as ResultList;
                    }
                    mergedResult.AddData(batchResult.GetData());
                    mergedResult.Meta.Total = batchResult.Meta.Total;
                    // The merged Meta reports the caller's original Limit and Offset, not those of
                    // the last batch.
                    mergedResult.Meta.Limit = originalLimit;
                    mergedResult.Meta.Skipped = originalOffset;

                    count = batchResult.GetCount();
                    // This counts what was asked for, not what came back.
                    totalRequested += batchSize;

                }
                // Say Limit is 0, Offset is 100 and Total is 2300. Batches run while
                // totalRequested is below 2200, so three batches run and totalRequested ends at
                // 3000. An empty batch stops the loop in every case.
                while (
                    // limit is unset or reached
                    ((originalLimit <= 0)
                    || (originalLimit - totalRequested) > 0)
                    &&
                    // total is unknown or reached
                    ((mergedResult.Meta.Total <= 0)
                    || (totalRequested < (mergedResult.Meta.Total - originalOffset)))
                    &&
                    // the last query retrieved some number of records
                    (count != 0));


                if (transformResults)
                {
                    // Creates the real TResult here, copies the merged Meta into it and fills it
                    // with each merged document passed through the selector.
                    var result = Activator.CreateInstance(typeof(TResult)) as ResultList;
                    result.Meta = mergedResult.Meta;
                    result.AddData(mergedResult.GetData().Select(d => queryBuilder.Selector.DynamicInvoke(new [] { d })));
                    return (TResult)(object)result;
                }

                return (TResult)(object)mergedResult;
        }
    }
}
