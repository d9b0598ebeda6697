/*
 * Async extension methods that execute or extend a query only when the source is an
 * ApiQueryable<T>. A null source throws ArgumentNullException, and any other queryable throws a
 * plain Exception. ToListAsync and FirstOrDefaultAsync use ExecuteAsync, FetchAsync returns the
 * full ResultList with its metadata, and CountAsync asks for the count only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace BrivaTix.Core.Api.Client
{
    public static class ApiQueryableExtensions
    {
        public static async Task<List<T>> ToListAsync<T>(this IQueryable<T> source, CancellationToken cancellationToken = default(CancellationToken)) where T : class
        {
            if (source == null)
                throw new ArgumentNullException("source");

            ApiQueryable<T> data = source as ApiQueryable<T>;

            // Materialises the executed result into a new List.
            if (data != null)
                return (await data.ExecuteAsync(cancellationToken).ConfigureAwait(false)).ToList();
            else
                throw new Exception("Queryable source must be a ApiQueryable<T>.");
        }

        public static async Task<ResultList<T>> FetchAsync<T>(this IQueryable<T> source, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (source == null)
                throw new ArgumentNullException("source");

            ApiQueryable<T> data = source as ApiQueryable<T>;

            if (data != null)
                return await data.ExecuteResultListAsync(cancellationToken).ConfigureAwait(false);
            else
                throw new Exception("Queryable source must be a ApiQueryable<T>.");
        }

        public static async Task<T> FirstOrDefaultAsync<T>(this IQueryable<T> source, CancellationToken cancellationToken = default(CancellationToken)) where T : class
        {
            if (source == null)
                throw new ArgumentNullException("source");

            // Narrows the query to a single element before it runs. Take returns a new queryable,
            // so the cast below is made on the narrowed query.
            source = source.Take(1);
            ApiQueryable<T> data = source as ApiQueryable<T>;

            if (data != null)
                return (await data.ExecuteAsync(cancellationToken).ConfigureAwait(false)).FirstOrDefault();
            else
                throw new Exception("Queryable source must be a ApiQueryable<T>.");
        }

        public static async Task<int> CountAsync<T>(this IQueryable<T> source, CancellationToken cancellationToken = default(CancellationToken)) where T : class
        {
            if (source == null)
                throw new ArgumentNullException("source");

            ApiQueryable<T> data = source as ApiQueryable<T>;

            if (data != null)
                return await data.ExecuteCountAsync(cancellationToken).ConfigureAwait(false);
            else
                throw new Exception("Queryable source must be a ApiQueryable<T>.");
        }

        /// <summary>
        /// No null check is made here, so a null source falls through to the generic exception.
        /// </summary>
        public static IQueryable<T> Include<T, TField>(this IQueryable<T> source, Expression<Func<T, TField>> fieldSelector)
            where T : class
        {
            ApiQueryable<T> data = source as ApiQueryable<T>;

            if (data != null)
            {
                // The include is recorded on the existing queryable, and the same instance is
                // returned rather than a new query.
                data.Include(fieldSelector);
                return source;
            }
            else
                throw new Exception("Queryable source must be a ApiQueryable<T>.");
        }
    }
}
