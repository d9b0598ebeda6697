/*
 * Lowers only the first character of a name to give the camelCase form used for JSON field names,
 * so "OrderDate" becomes "orderDate".
 */
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;


namespace BrivaTix.Core.Api.Client
{
    public static class StringHelper
    {
        public static string ToCamelCase(this string str)
        {
            return string.IsNullOrEmpty(str) ? str : str.Length == 1 ? str.ToLower(): char.ToLowerInvariant(str[0]) + str[1..];
        }
    }
}
