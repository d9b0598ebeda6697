/*
 * Declares a typed CRUD contract where records are read as TRead and sent as TWrite, with each
 * call returning a Result or ResultList wrapper and accepting an optional cancellation token.
 * Queries go either through FindAsync, with an expression or a raw filter string plus paging and
 * shaping options, or through GetQueryable.
 */
using System.Threading.Tasks;
using System.Linq;
using System.Linq.Expressions;
using System;
using System.Threading;
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public interface ICrudClient<TRead, TWrite> : ICrudApiClient
    {
        Task<Result<TRead>> GetAsync(string uid, CancellationToken cancellationToken = default);

        Task<ResultList<TRead>> GetAllAsync(CancellationToken cancellationToken = default);

        Task<ResultList<TRead>> FindAsync(
            Expression<Func<TRead, bool>> filter,
            int? limit = default,
            int? offset = default,
            string sort = null,
            string fields = null,
            string search = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// FindAsync() with no arguments binds here, since the expression overload needs its
        /// filter; FindAsync(null) matches both overloads equally and won't compile.
        /// </summary>
        Task<ResultList<TRead>> FindAsync(
            string filter = null,
            int? limit = default,
            int? offset = default,
            string sort = null,
            string fields = null,
            string search = null,
            CancellationToken cancellationToken = default);

        Task<Result<TRead>> UpdateAsync(
            string uid,
            TWrite payload,
            CancellationToken cancellationToken = default);

        Task<Result<TRead>> CreateAsync(
            TWrite payload,
            CancellationToken cancellationToken = default);

        IQueryable<TRead> GetQueryable(
            Expression<Func<TRead, bool>> filter = null);
    }
}
