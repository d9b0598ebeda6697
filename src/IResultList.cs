/*
 * Wraps a list of T as Data and adds metadata through IMeta.
 */
using System.Collections.Generic;

namespace BrivaTix.Core.Api.Client
{
    public interface IResultList<T>: IMeta
    {
        List<T> Data { get; set; }
    }
}
