/*
 * A LINQ queryable over API documents of type TDoc that holds an expression tree and hands it to
 * an ApiQueryProvider to run. Enumeration runs the tree synchronously, and the async methods run
 * it through the provider's ExecuteAsync; both expect a ResultList of TDoc and yield an empty list
 * when the result or its data is null. ExecuteCountAsync wraps the current tree in a
 * Queryable.Count call and reads the number from the response metadata. Include changes this
 * instance's tree in place and returns the same object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    internal class ApiQueryable<TDoc> : IOrderedQueryable<TDoc>
    {
        public ApiQueryable(ApiQueryProvider provider, Expression expression = null)
        {
            Provider = provider ?? throw new ArgumentNullException("provider");

            if (expression == null)
            {
                // With no expression given, the root of the tree is a constant that refers to this
                // instance.
                expression = Expression.Constant(this);
            }

            // The expression must produce an IQueryable of TDoc, so a tree built for another
            // element type is rejected here.
            if (!typeof(IQueryable<TDoc>).IsAssignableFrom(expression.Type))
            {
                throw new ArgumentOutOfRangeException("expression");
            }

            Expression = expression;
        }

        public IQueryProvider Provider { get; private set; }
        public Expression Expression { get; private set; }

        public System.Type ElementType { get { return typeof(TDoc); } }

        public IEnumerator<TDoc> GetEnumerator()
        {
            var query = Provider.Execute<ResultList<TDoc>>(Expression);
            return (query?.Data ?? new List<TDoc>()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public async Task<IEnumerable<TDoc>> ExecuteAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var result = await ExecuteResultListAsync(cancellationToken);
            return result?.Data ?? new List<TDoc>();
        }

        public async Task<ResultList<TDoc>> ExecuteResultListAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // The cast holds because the constructor takes only an ApiQueryProvider and Provider
            // is set nowhere else.
            return await ((ApiQueryProvider)Provider).ExecuteAsync<ResultList<TDoc>>(Expression, cancellationToken).ConfigureAwait(false);
        }

        public async Task<int> ExecuteCountAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var countMethod = TypeHelper.GetMethod(
                name: nameof(Queryable.Count),
                parameterCount: 0
            );
            var countedMethod = countMethod.MakeGenericMethod(typeof(TDoc));

            // Count becomes the outermost call, as in Where(f).Count(), and the reply is still
            // read as a ResultList whose Meta.Total carries the number.
            var countExpression = Expression.Call(null, countedMethod, Expression);
            var metaResult = await ((ApiQueryProvider)Provider).ExecuteAsync<ResultList<TDoc>>(
                countExpression, cancellationToken
            ).ConfigureAwait(false);

            return metaResult.Meta.Total;
        }

        public ApiQueryable<TDoc> Include<T, TField>(Expression<System.Func<T, TField>> fieldSelector)
        {
            // Picks the first public method of ApiQueryableExtensions whose name starts with
            // Include and that has two parameters, then binds it to TDoc and TField; the
            // selector's T is not used in the binding.
            var includeMethod = typeof(ApiQueryableExtensions)
                .GetMethods().FirstOrDefault(m => m.Name.StartsWith("Include") && m.GetParameters().Length == 2)
                .MakeGenericMethod(typeof(TDoc), typeof(TField));

            var query = Expression.Call(null, includeMethod, Expression, fieldSelector);

            // Reassigning Expression changes this queryable itself, unlike standard LINQ
            // operators, which return a new query.
            Expression = query;
            return this;
        }
    }
}
