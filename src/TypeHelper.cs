/*
 * Works out the element type of a sequence type by searching the type, then its interfaces, then
 * its base types for an IEnumerable<T>, and finds Queryable methods by name and argument count.
 * GetElementType maps List<Foo> or Foo[] to Foo and returns any other type unchanged; string is
 * treated as a plain value, not as a sequence of chars.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;


namespace BrivaTix.Core.Api.Client
{
    internal static class TypeHelper
    {
        /// <summary>
        /// https://stackoverflow.com/questions/30104760/c-sharp-get-type-from-ienumerablet
        /// and
        /// http://msdn.microsoft.com/vstudio/hh880829.aspx
        /// </summary>
        /// <param name="seqType"><see cref="Type"/></param>
        /// <returns><see cref="Type"/></returns>
        internal static Type GetElementType(Type seqType)
        {
            // When no IEnumerable<T> is found, including for null and string, the input type
            // itself is returned.
            return FindIEnumerable(seqType) is { } ienumerable
                ? ienumerable.GetGenericArguments()[0]
                : seqType;
        }

        /// <summary>
        /// Tries to find a method in the Queryable class by its name
        /// (see http://msdn.microsoft.com/en-us/library/bb767278.aspx for other methods)
        /// </summary>
        /// <param name="name"><see cref="string"/></param>
        /// <param name="parameterCount"><see cref="int"/></param>
        /// <param name="predicate"><see cref="Func{MethodInfo,Boolean}"/></param>
        /// <returns><see cref="MethodInfo"/></returns>
        internal static MethodInfo GetMethod(string name, int parameterCount = 0, Func<MethodInfo, bool> predicate = null)
        {
            // parameterCount counts the arguments after the source, so ("Take", 1) matches
            // Take(source, count). Single throws when no overload or more than one matches, so
            // names such as Where, which has two overloads with two parameters, need a predicate
            // to pick one.
            return typeof(Queryable).GetTypeInfo()
                .GetDeclaredMethods(name)
                .Single(mi => mi.GetParameters().Length == parameterCount + 1 && (predicate == null || predicate(mi)));
        }

        /// <summary>
        /// Identifies whether the sequence type is an enumerable
        /// </summary>
        private static Type FindIEnumerable(Type seqType)
        {
            switch (seqType)
            {
                case null:
                // string is ruled out first; otherwise it would be found as IEnumerable<char>.
                case { } t when t == typeof(string):
                    return null;
                case var t when t.IsArray:
                    // An array gives IEnumerable of its element type directly.
                    return typeof(IEnumerable<>).MakeGenericType(seqType.GetElementType());
                case var t when t.IsGenericType:
                    // Each generic argument is tried in turn; List<Foo> matches on Foo. For
                    // Dictionary<K,V> neither K nor V matches, so the search goes on to the
                    // interfaces and finds IEnumerable<KeyValuePair<K,V>>.
                    foreach (var arg in seqType.GetGenericArguments())
                    {
                        var ienum = typeof(IEnumerable<>).MakeGenericType(arg);
                        if (ienum.IsAssignableFrom(seqType))
                        {
                            return ienum;
                        }
                    }
                    break;
            }
        
            var ifaces = seqType.GetInterfaces();
            switch (ifaces)
            {
                case { } ifs when ifs.Length > 0:
                
                    // Each interface is searched recursively, and the first one that yields an
                    // IEnumerable<T> decides the result.
                    foreach (var iface in ifaces)
                    {
                        var ienum = FindIEnumerable(iface);

                        if (ienum != null)
                            return ienum;
                    }
                    break;
            }

            switch (seqType.BaseType)
            {
                case { } t when t != null && t != typeof(object):
                    // A class that gets its sequence interface only through a base class is
                    // resolved by walking up the base types; object ends the walk.
                    return FindIEnumerable(seqType.BaseType);
            }

            // A type with no IEnumerable<T> anywhere in its hierarchy ends here.
            return null;
        }
    }
}
