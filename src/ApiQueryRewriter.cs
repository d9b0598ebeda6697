/*
 * Turns a LINQ expression tree over a document type into a JSON filter language whose operators
 * start with an underscore, such as _eq, _in and _starts_with, and also collects sorts, expands,
 * selected fields, aliases, limit, offset and a count aggregate on an ApiQueryBuilder.
 * GetQueryBuilder starts a fresh builder and visits the root. Each query operator (Where, OrderBy,
 * Take and so on) visits its source argument first, so operators are recorded from the innermost
 * call outward. TransformOperand is the recursive core: it folds closure values to constants with
 * ExpressionHelper.PartialEval, then maps members to dotted JSON paths, constants to JSON literals
 * and operators to JSON objects. ExpressionHelper does that folding in two passes: Nominator marks
 * subtrees that never touch the lambda parameter, and SubtreeEvaluator compiles each of them and
 * replaces it with a constant.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace BrivaTix.Core.Api.Client
{
    /// <summary>
    /// All translation state lives in QueryBuilder, which the Transform methods change while they
    /// visit, so one instance builds one query at a time.
    /// </summary>
    internal class ApiQueryRewriter : ExpressionVisitor
    {
        /// <summary>
        /// GetQueryBuilder replaces this builder on each call; Filters, Sorts, Expands, Fields and
        /// Aliases are added to whichever builder is current.
        /// </summary>
        private ApiQueryBuilder QueryBuilder { get; set; } = new ApiQueryBuilder();
        public ApiQueryRewriter(Expression expression, Type docType, Type resultType = null)
        {
            Expression = expression;
            DocType = docType;

            // For a sequence type such as List<Foo> or Foo[] this holds Foo; any other type is
            // kept as given, and a null resultType stays null.
            ResultType = TypeHelper.GetElementType(resultType);
        }

        public Expression Expression { get; }
        public Type DocType { get; }
        public Type ResultType { get; }

        public string RewriteQuery()
        {
            // Each call rebuilds the builder from the expression, so calling it twice gives the
            // same text rather than doubled filters.
            return GetQueryBuilder().ToRequestQuery();

        }
        public ApiQueryBuilder GetQueryBuilder()
        {
            // Without a fresh builder, a second call would add its filters and sorts to those left
            // by the first.
            QueryBuilder = new ApiQueryBuilder();
            // Any other root, such as a constant for the bare query source, yields an empty
            // builder.
            if (Expression is MethodCallExpression || Expression is LambdaExpression)
                Visit(Expression);
            return QueryBuilder;
        }

        /// <summary>
        /// Binary and unary nodes add one filter and return at once, so base.Visit never walks
        /// their children and their inner parts are not added as separate filters. A method call is
        /// translated only for its effect on QueryBuilder, and the string it returns is dropped
        /// here.
        /// </summary>
        public override Expression Visit(Expression expression)
        {
            if (expression == null)
                return expression;

            if (expression is LambdaExpression)
            {
                // The folded lambda is what base.Visit walks later, and the filter added below is
                // built from its body, so captured locals are constants there.
                var lambda = (LambdaExpression)ExpressionHelper.PartialEval(expression);
                expression = lambda;
                // A lambda whose body is a binary expression adds no filter here; base.Visit walks
                // into the body and the binary case below adds it. A method-call body is added
                // here and is met again by base.Visit, where its string is dropped.
                if (lambda.Body is MethodCallExpression m)
                {
                    QueryBuilder.Filters.Add(TransformMethodCallExpression(m));
                }
                else if (lambda.Body is MemberExpression member)
                {
                    // A bare boolean body such as x => x.IsActive becomes {"isActive": { "_eq":
                    // true } } through TransformCondition.
                    QueryBuilder.Filters.Add(TransformCondition(member));
                }
            }

            if (expression is BinaryExpression bNode)
            {
                // For x.Age > 18 this adds {"age": { "_gt": 18 } }; an && or || tree becomes one
                // nested filter, not several.
                QueryBuilder.Filters.Add(TransformBinaryExpression(bNode));
                return bNode;
            }

            if (expression is UnaryExpression uNode)
            {
                QueryBuilder.Filters.Add(TransformUnaryExpression(uNode));
                return uNode;
            }

            if (expression is MethodCallExpression mNode)
            {
                // Where, OrderBy, Take, Select and the like record their part on QueryBuilder
                // inside this call.
                TransformMethodCallExpression(mNode);
                return mNode;
            }

            return base.Visit(expression);
        }

        /// <summary>
        /// Maps a comparison or a logical join to JSON. For x.Age &gt; 18, left is "age", op is
        /// "_gt" and right is "18", which gives {"age": { "_gt": 18 } }. The left operand goes into
        /// the key position and the right into the value position, so the field belongs on the
        /// left.
        /// </summary>
        protected string TransformBinaryExpression(BinaryExpression b)
        {
            string ret;
            string op;
            string left;
            string right;
            // Set for && and ||, whose two sides are whole conditions that go into an array
            // instead of a field key and a value.
            bool join = false;

            switch (b.NodeType)
            {
                case ExpressionType.Equal:
                    op = "_eq";
                    break;

                case ExpressionType.AndAlso:
                    op = "_and";
                    join = true;
                    break;

                case ExpressionType.OrElse:
                    op = "_or";
                    join = true;
                    break;

                case ExpressionType.LessThan:
                    op = "_lt";
                    break;

                case ExpressionType.GreaterThan:
                    op = "_gt";
                    break;

                case ExpressionType.LessThanOrEqual:
                    op = "_lte";
                    break;

                case ExpressionType.GreaterThanOrEqual:
                    op = "_gte";
                    break;

                case ExpressionType.NotEqual:
                    op = "_neq";
                    break;

                default:
                    // Arithmetic and other node types such as Add or Coalesce have no mapping and
                    // stop the translation.
                    throw new NotImplementedException(string.Format("Operator '{0}' is not supported.", b.NodeType));
            }

            // For a join, TransformCondition lets a bare bool member such as x.IsActive stand as a
            // condition on its own.
            left = join ? TransformCondition(b.Left) : TransformOperand(b.Left);

            // C# compiles x.Type == OrgType.Church to Convert(x.Type) == 1. The number is turned
            // back into the field's enum, so it goes out as the enum's text like any enum constant.
            var enumType = b.Left is UnaryExpression { NodeType: ExpressionType.Convert } convert
                ? Nullable.GetUnderlyingType(convert.Operand.Type) ?? convert.Operand.Type : null;
            // When the right side folds to null, as in x.Type == null on a nullable enum, the
            // pattern does not match and the value is written as null. A non-enum Convert on the
            // left, such as an int widened to long, leaves enumType non-enum, so the normal path
            // is used.
            right = enumType != null && enumType.IsEnum && ExpressionHelper.PartialEval(b.Right) is ConstantExpression { Value: { } number }
                ? TransformOperand(Expression.Constant(Enum.ToObject(enumType, number)))
                : join ? TransformCondition(b.Right) : TransformOperand(b.Right);

            if (join)
            {
                // Example: a && b gives {"_and": [ A, B ] }, where A and B are the
                // already-translated sides.
                ret = "{" + "\"" + op + "\":" + " [ " + left + ", " + right + " ] }";
            }
            else
            {
                // Example: x.Name != "Ann" gives {"name": { "_neq": "Ann" } }.
                ret = "{" + "\"" + left + "\": { \"" + op + "\": " + right + " } }";
            }

            return ret;
        }
        /// <summary>
        /// Selects a case by method name alone, not by declaring type, so any method with one of
        /// these names is read the same way. Predicate methods return a JSON fragment. Query
        /// operators first visit Arguments[0], the source, so inner calls record their parts first,
        /// and then record their own part and return it.
        /// </summary>
        protected string TransformMethodCallExpression(MethodCallExpression e)
        {
            var method = e.Method.Name;

            switch (method)
            {
                case "StartsWith":
                    // e.Object is the string member, for example x.Name in
                    // x.Name.StartsWith("Jo").
                    string startsWithProp = TransformOperand(e.Object);
                    string startsWithValue = "";
                    // Only the first argument is read, so an extra StringComparison argument has
                    // no effect. A captured local is already a constant here because the lambda or
                    // body was folded first.
                    if (e.Arguments[0] is ConstantExpression c && c.Type == typeof(string))
                    {
                        // A null constant becomes an empty value, which gives "_starts_with": "".
                        startsWithValue = c.Value?.ToString() ?? "";
                    }
                    else
                    {
                        throw new Exception("StartsWith is only supported for constant expressions");
                    }
                    
                    // JsonConvert.ToString quotes and escapes the value; StartsWith("Jo") on
                    // x.Name gives {"name": { "_starts_with": "Jo" }}.
                    return "{\"" + startsWithProp + "\": { \"_starts_with\": " + JsonConvert.ToString(startsWithValue) + " }}";
                
                case "EndsWith":
                    string endsWithProp = TransformOperand(e.Object);
                    string endsWithValue = "";
                     // Same rule as StartsWith: only a string constant is accepted, and any
                     // comparison argument is not read.
                     if (e.Arguments[0] is ConstantExpression ce && ce.Type == typeof(string))
                    {
                        endsWithValue = ce.Value?.ToString() ?? "";
                    }
                     else
                    {
                        throw new Exception("EndsWith is only supported for constant expressions");
                    }
                     
                    // EndsWith("son") on x.Name gives {"name": { "_ends_with": "son" }}.
                    return "{\"" + endsWithProp + "\": { \"_ends_with\": " + JsonConvert.ToString(endsWithValue) + " }}";
                    
                // Contains has three forms. A string member containing text becomes _contains. A
                // constant collection containing a field becomes _in. A collection field
                // containing a constant becomes _contains on that field. The rewrites below bring
                // span and instance calls into the two-argument Enumerable form.
                case "Contains":
                    // C# 14 binds array.Contains(x.Field) to MemoryExtensions.Contains(op_Implicit(array),
                    // x.Field[, comparer]). It is read as Enumerable.Contains(array, x.Field).
                    if (e.Method.DeclaringType == typeof(MemoryExtensions) && e.Arguments[0] is MethodCallExpression { Method.Name: "op_Implicit" } span)
                        e = Expression.Call(typeof(Enumerable), method, e.Method.GetGenericArguments(), span.Arguments[0], e.Arguments[1]);
                    // A collection's own Contains, as in list.Contains(x.Field), is read the same way.
                    if (e.Object != null && e.Object.Type != typeof(string) && e.Arguments.Count == 1)
                        e = Expression.Call(typeof(Enumerable), method, new[] { e.Method.GetParameters()[0].ParameterType }, e.Object, e.Arguments[0]);

                    // handle: prop.Contains("value")
                    if (e.Object is MemberExpression && e.Object.Type == typeof(string)
                        && e.Arguments.Count == 1 && e.Arguments[0] is ConstantExpression)
                    {
                        // Reached for x.Name.Contains("an"), which gives {"name": { "_contains":
                        // "an" }}.
                        var containsStringProperty = TransformOperand(e.Object);
                        var containsStringValue = TransformOperand(e.Arguments[0]);

                        // A null argument is refused here rather than sent as "_contains": null.
                        if (((ConstantExpression)e.Arguments[0]).Value != null)
                        {
                            return "{\"" + containsStringProperty + "\": { \"_contains\": " + containsStringValue + " }}";
                        
                        }
                        
                        throw new Exception("Contains method cannot be used with an null value.");
                    }


                    // Two-argument form Enumerable.Contains(source, value), whether written that
                    // way or produced by the rewrites above.
                    if (e.Arguments.Count == 2)
                    {
                        // Folding the source turns a captured array or list into a constant.
                        // Strings are excluded because a string is itself an IEnumerable of chars.
                        if(ExpressionHelper.PartialEval(e.Arguments[0]) is ConstantExpression { Type: { } constantExpressionType} list && constantExpressionType != typeof(string))                        { 
                            if (constantExpressionType.GetInterfaces().Any(i => i == typeof(IEnumerable)))
                            {
                                var field = TransformOperand(e.Arguments[1]);
                                // Null entries are dropped, so { "a", null } is sent as ["a"]. A
                                // null list or a list with only nulls gives "_in": [], which the
                                // filter reads as an empty set.
                                var singleValues = list.Value == null ? null : ((IEnumerable) list.Value).Cast<object>().Where(o => o != null).ToArray();
                                if (singleValues?.Length == 0 || singleValues == null)
                                {
                                    return "{\"" + field + "\": { \"_in\": [] }}";
                                }

                                // The first entry's runtime type decides quoting for the whole
                                // list. { "a", "b" } and enums give ["a","b"]; other entries are
                                // written as constants of their type are, so { 1, 2 } gives [1,2].
                                if (singleValues[0].GetType() == typeof(string) || singleValues[0].GetType() == typeof(Guid) || singleValues[0].GetType().IsEnum)
                                {
                                    // Guids and enums go through ToString before quoting, so an
                                    // enum is sent by name, as in a single enum comparison.
                                    return "{\"" + field + "\": { \"_in\": [" +
                                           string.Join(",", singleValues.Select(v => JsonConvert.ToString(v.ToString()))) +
                                           "] }}";
                                }

                                // Each entry goes through the constant rules, so ints are written
                                // bare and DateTimes become quoted dates.
                                return "{\"" + field + "\": { \"_in\": [" + string.Join(",", singleValues.Select(v => TransformOperand(Expression.Constant(v)))) + "] }}";
                            }
                        }
                    }
                    
                    // Reached when the source is a document member, as in x.Tags.Contains("vip"),
                    // which gives {"tags": { "_contains": "vip" }}.
                    if (e.Arguments.Count == 2 && e.Arguments[0] is MemberExpression)
                    {
                        // We may have constant second argument
                        if (e.Arguments[1] is ConstantExpression rConstExpr)
                        {
                            // Arguments[0] is the collection member on the document, and its path
                            // is the key.
                            var field = TransformOperand(e.Arguments[0]);
                            // A null constant leaves keywords null and falls through to the error
                            // below.
                            var keywords = rConstExpr.Value?.ToString();
                            if (keywords != null)
                            {
                                // Strings and Guids are quoted; any other constant is written with
                                // its plain ToString text, so 5 is sent as 5.
                                if (e.Arguments[1].Type == typeof(string) || e.Arguments[1].Type == typeof(Guid))
                                    return "{\"" + field + "\": { \"_contains\": " + JsonConvert.ToString(keywords) + " }}";
                                else
                                    return "{\"" + field + "\": { \"_contains\": " + keywords + " }}";
                            }

                            
                        }
                        // Or, we might have a member expression
                        else if (e.Arguments[1] is MemberExpression)
                        {
                            // Comparing two fields has no filter form, so a member on both sides
                            // is refused.
                            throw new Exception("Contains is only supported for constant expressions");
                        }
                    }

                    // Also reached when the source is neither a constant collection nor a document
                    // member.
                    throw new Exception("'Contains' is only supported for simple expressions with non-null values.");

                case "Where":
                    // The source must be a sequence of the root document type, for example
                    // IQueryable<DocType>; a Where on a projected or nested sequence is refused.
                    if (TypeHelper.GetElementType(e.Arguments[0].Type) != DocType)
                    {
                        throw new Exception("Where expressions are only supported on the root type.");
                    }

                    // The source is visited first, so filters from earlier Where calls are added
                    // before this one.
                    Visit(e.Arguments[0]);

                    // Queryable passes the predicate as a Quote node around the lambda, so the
                    // lambda is its operand.
                    if( e.Arguments[1] is UnaryExpression unaryExp && unaryExp.Operand is LambdaExpression lambda)
                    {
                        var where = TransformCondition(lambda.Body);
                        // Each Where adds its own entry to Filters; two Where calls give two
                        // filters rather than one _and.
                        QueryBuilder.Filters.Add(where);
                        return where;
                    }
                    
                    throw new Exception("Syntax of Select expression not supported.");

                case "Select":
                    // Visiting the source first records filters, sorts and paging that come before
                    // the projection.
                    Visit(e.Arguments[0]);

                    if(e.Arguments[1] is UnaryExpression selectUnaryExpression && selectUnaryExpression.Operand is LambdaExpression selectLambda)
                    { 
                        if (selectLambda.Body is MemberExpression mExp)
                        {
                            // Only primitive and string members are refused; a member of another
                            // type, such as a nested object or DateTime, goes on to
                            // TransformOperand.
                            if (mExp.Type.IsPrimitive || mExp.Type == typeof(string))
                            {
                                throw new Exception("Selecting '" + mExp.Member.Name + "' as a scalar value is not supported due to serialization limitations. Instead, create an anonymous object containing the '" + mExp.Member.Name + "' field. e.g. o => new { o." + mExp.Member.Name + " }.");
                            }
                        }

                        // For an anonymous type body, TransformOperand adds each field to
                        // QueryBuilder.Fields and registers aliases; a plain member body only
                        // returns its path and adds no field.
                        var sel = TransformOperand(selectLambda.Body);
                        // The compiled projection is kept on the builder so it can be run on each
                        // returned document.
                        var selector = selectLambda.Compile();

                        QueryBuilder.Selector = selector;

                        return sel;
                    }
                        
                    throw new Exception("Syntax of Select expression not supported.");

                case "IsNullOrEmpty":
                    // string.IsNullOrEmpty(x.Name) gives an _or of {"name": { "_null": true } }
                    // and {"name": { "_eq": "" } }.
                    var op = TransformOperand(e.Arguments[0]);
                    return "{ \"_or\" : [ { \"" + op + "\" : { \"_null\" : true } } , { \"" + op + "\" : { \"_eq\" : \"\" } } ] }";
                
                case "Cast":
                    // Cast changes only the static element type, so it adds nothing and the empty
                    // string marks that it has no filter text.
                    Visit(e.Arguments[0]);
                    return "";
                
                case "OrderBy":
                case "ThenBy":
                    // Sorts grows in call order because the source is visited first, so OrderBy(x
                    // => x.Name).ThenBy(x => x.Age) gives ["name", "age"].
                    Visit(e.Arguments[0]);
                    if(e.Arguments[1] is UnaryExpression orderByUnaryExpression && orderByUnaryExpression.Operand is LambdaExpression orderByLambda)
                    {
                        // The lambda's parameter must be exactly DocType; a sort after a Select to
                        // another type is refused.
                        if (orderByLambda.Parameters[0].Type != DocType)
                        {
                            throw new Exception("Ordering is only supported on root document type " + DocType.Name);
                        }

                        // A nested member gives a dotted path, so x.Owner.Name sorts by
                        // "owner.name".
                        var orderby = TransformOperand(orderByLambda.Body);
                        QueryBuilder.Sorts.Add(orderby);

                        return orderby;
                    }
                    
                    throw new Exception("Order by expression not supported.");

                case "OrderByDescending":
                case "ThenByDescending":
                
                    Visit(e.Arguments[0]);

                    if (e.Arguments[1] is UnaryExpression orderByDescendingUnaryExpression && orderByDescendingUnaryExpression.Operand is LambdaExpression orderByDescendingLambda)
                    {
                        if (orderByDescendingLambda.Parameters[0].Type != DocType)
                        {
                            throw new Exception("Ordering is only supported on root document type " + DocType.Name);
                        }
                    
                        // The leading minus marks a descending key, so ThenByDescending(x =>
                        // x.Age) adds "-age".
                        var orderByDescending = "-" + TransformOperand(orderByDescendingLambda.Body);
                        QueryBuilder.Sorts.Add(orderByDescending);
                        return orderByDescending;

                    }
                    throw new Exception("Order by descending expression not supported.");

                case "Include":
                    Visit(e.Arguments[0]);
                    if (e.Arguments[1] is UnaryExpression includedUnaryExpression && includedUnaryExpression.Operand is LambdaExpression includedLambda)
                    {
                        if (includedLambda.Parameters[0].Type != DocType)
                        {
                            throw new Exception("Expanding is only supported on root document type " + DocType.Name);
                        }
                        
                        // The member path becomes the expand entry; x.Owner.Address gives
                        // "owner.address".
                        var included = TransformOperand(includedLambda.Body);
                        QueryBuilder.Expands.Add(included);
                        return included;
                    }
                    
                    throw new Exception("Expand expression not supported.");

                case "ToString":
                    // Need to ignore increasingly wrapped ToString/Object method calls
                    return TransformOperand(e.Object);

                case "Count":
                case "LongCount":
                    // Count(predicate) filters as Where(predicate) does.
                    Visit(e.Arguments.Count == 2 ? Expression.Call(typeof(Queryable), nameof(Queryable.Where), e.Method.GetGenericArguments(), e.Arguments[0], e.Arguments[1]) : e.Arguments[0]);
                    // Count and LongCount set the same aggregate; without a predicate only the
                    // source is visited.
                    var agg = "count";
                    QueryBuilder.AggregateFunction = agg;
                    return agg;
                

                case "Take":
                    Visit(e.Arguments[0]);
                    if (e.Arguments[1] is ConstantExpression take)
                    {
                        // The argument must already be a ConstantExpression at this point; a count
                        // in any other form throws below.
                        QueryBuilder.Limit = (int)take.Value;
                        return QueryBuilder.Limit.ToString();
                    }
                    
                    throw new Exception("Format for Take expression not supported.");

                case "Skip":
                    Visit(e.Arguments[0]);
                    if (e.Arguments[1] is ConstantExpression skip)
                    {
                        // Same rule as Take: only a constant node sets Offset.
                        QueryBuilder.Offset = (int)skip.Value;
                        return QueryBuilder.Offset.ToString();
                    }

                    throw new Exception("Format for Skip expression not supported.");

                default:
                    // Any other name, including First, Any and Sum, is refused.
                    throw new Exception("Method call " + e.Method.Name + " not supported.");
            }
        }

        /// <summary>
        /// Not is handled on the translated text: the operand is translated, then every quoted key
        /// that starts with an underscore is swapped for its inverse. For !(x.Age &gt; 18) the text
        /// {"age": { "_gt": 18 } } becomes {"age": { "_lte": 18 } }. For !(a &amp;&amp; b), _and
        /// becomes _or and both inner operators flip.
        /// </summary>
        protected string TransformUnaryExpression(UnaryExpression u)
        {
            if (u.NodeType == ExpressionType.Not)
            {
                // Matches a quoted key that starts with an underscore and is followed by a colon,
                // so operators are matched and field names are not.
                var regex = new Regex(@"""(_[a-z_]+)""\s?:");
                var expr = TransformOperand(u.Operand);

                // A negated bare member such as !x.IsActive translates to "isActive" alone, has no
                // operator key and reaches the exception below.
                if (regex.IsMatch(expr))
                {
                   
                    return regex.Replace(expr, (match) =>
                        {
                            var op = match.Success ? match.Groups[1].Value : null;
                            if (op != null)
                            {
                                var inverseop = GetInverseOperator(op);
                                if (inverseop != null)
                                    return "\"" + inverseop + "\":";
                            }

                            // One operator without an inverse makes the whole negation fail rather
                            // than leaving part of it unflipped.
                            throw new Exception("Unable to parse ! expression. Consider rewriting query.");
                        }
                    );
                }
                throw new Exception("Unable to parse ! expression. Consider rewriting query.");
            }
            if (u.NodeType == ExpressionType.Convert)
                return TransformOperand(u.Operand);

            throw new Exception($"Unary expression of type {u.GetType()} and nodeType {u.NodeType} not supported. ");
        }

        /// <summary>
        /// Returns the negation of one filter operator, or null when none is known. Each pair maps
        /// both ways, so negating twice gives back the original, and _and and _or swap as De
        /// Morgan's law needs when every inner operator is flipped as well.
        /// </summary>
        protected string GetInverseOperator(string op)
        {
            switch (op)
            {
                case "_or":
                    return "_and";
                case "_and":
                    return "_or";
                case "_eq":
                    return "_neq";
                case "_neq":
                    return "_eq";
                case "_lt":
                    // Not less-than is greater-than-or-equal, and likewise for the other three
                    // orderings below.
                    return "_gte";
                case "_lte":
                    return "_gt";
                case "_gt":
                    return "_lte";
                case "_gte":
                    return "_lt";
                case "_in":
                    return "_nin";
                case "_nin":
                    return "_in";
                case "_null":
                    return "_nnull";
                case "_nnull":
                    return "_null";
                case "_contains":
                    return "_ncontains";
                case "_ncontains":
                    return "_contains";
                case "_starts_with":
                    return "_nstarts_with";
                case "_nstarts_with":
                    return "_starts_with";
                case "_ends_with":
                    return "_nends_with";
                case "_nends_with":
                    return "_ends_with";
                case "_between":
                    return "_nbetween";
                case "_nbetween":
                    return "_between";
                case "_empty":
                    return "_nempty";
                case "_nempty":
                    return "_empty";
                case "_intersects":
                    return "_nintersects";
                case "_nintersects":
                    return "_intersects";
                case "_intersects_bbox":
                    return "_nintersects_bbox";
                case "_nintersects_bbox":
                    return "_intersects_bbox";
                default:
                    return null;
            }
        }

        /// <summary>
        /// A condition that is a bare boolean member, as in x.IsActive &amp;&amp; ..., is compared
        /// with true; any other condition is translated as it is.
        /// </summary>
        protected string TransformCondition(Expression e)
        {
            // x.IsActive becomes {"isActive": { "_eq": true } }; for a bool? member the true
            // constant is typed bool? so Expression.Equal accepts both sides.
            return TransformOperand(e is MemberExpression && (e.Type == typeof(bool) || e.Type == typeof(bool?)) ? Expression.Equal(e, Expression.Constant(true, e.Type)) : e);
        }

        /// <summary>
        /// Every value and path goes through here, and the first step folds parts that don't depend
        /// on the lambda parameter, so a captured local reaches the constant case with its current
        /// value.
        /// </summary>
        protected string TransformOperand(Expression e)
        {
            e = ExpressionHelper.PartialEval(e);
            switch (e)
            {
                case MemberExpression memberExpression:
                {
                    var jsonProps = new List<string>();
                    var dataMember = memberExpression.Member;
                    // An explicit JsonProperty name is used as written; otherwise the member name
                    // is camelCased, so OrderDate becomes "orderDate".
                    if (dataMember.GetCustomAttributes(typeof(JsonPropertyAttribute), true).FirstOrDefault() is JsonPropertyAttribute jsonProperty)
                    {
                        jsonProps.Add(jsonProperty.PropertyName);
                    } else {
                        jsonProps.Add(dataMember.Name.ToCamelCase());
                    }

                    // Walks up nested members: for x.Owner.Name the list is ["name", "owner"] and
                    // the reversed join gives "owner.name"; x.A.B.C gives "a.b.c". A member whose
                    // parent is the parameter or a static type yields its own name only.
                    if (memberExpression.Expression is MemberExpression)
                    {
                        jsonProps.Add(TransformOperand(memberExpression.Expression));
                    }
                    
                    return jsonProps.Aggregate((a1, a2) => a2 + "." + a1);
                }

                case NewExpression newExpression:
                {
                    // Example: new { o.Name, Total = o.Amount } gives props ["name", "amount"] and
                    // dataNames ["name", "total"].
                    var props = newExpression.Arguments.Select(arg => TransformOperand(arg)).ToArray();
                    var dataNames = newExpression.Members.Select(prop => prop.Name.ToCamelCase()).ToArray();

                    if (props.Length == dataNames.Length)
                    {
                        var accessor = new List<string>();
                        for (var i = 0; i < props.Length; i++)
                        {
                            // When the projected name equals the path, the field is requested by
                            // its own name.
                            if (props[i].Equals(dataNames[i]))
                            {
                                accessor.Add(props[i]);
                            } else                        
                            // If we have a alias (new) with a simple member (original) expression "steps = step.Length",
                            // set the mapping so basicCopy can do a straight mapping when selector is done
                            // Otherwise, it's more complicated, such as "sel = new { a, aa = a.Aa, b = b.Foo + b.Bar, c }",
                            // in which case we cannot set an alias
                            {
                                // new { o.Owner.Name } has the path "owner.name" but the name
                                // "name", so Aliases["name"] = "owner.name" and "name" is added to
                                // the field list.
                                if(!dataNames[i].Contains("."))
                                {
                                    QueryBuilder.Aliases[dataNames[i]] = props[i];
                                    accessor.Add(dataNames[i]);
                                }
                                else
                                {
                                    accessor.Add(props[i]);
                                }
                                
                            }
                        }
                        // Fields gets the names that went into accessor; for the example above
                        // that is ["name", "total"], with "total" mapped to "amount" in Aliases.
                        QueryBuilder.Fields.AddRange(accessor);
                        
                        // The returned text joins them with commas, as in "name,total".
                        return accessor.Aggregate((pc, pn) => pc + "," + pn);
                    }

                    throw new Exception("Selections must be anonymous types without a constructor.");
                }

                case BinaryExpression binaryExpression:
                    return TransformBinaryExpression(binaryExpression);

                case UnaryExpression unaryExpression:
                    return TransformUnaryExpression(unaryExpression);

                case MethodCallExpression methodCallExpression:
                    return TransformMethodCallExpression(methodCallExpression);

                case ConstantExpression constantExpression:

                    switch (constantExpression.Value)
                    {
                        case null:
                            // A null constant of any type is written as the JSON literal null.
                            return "null";
                        
                        default:

                            if (constantExpression.Type == typeof(string))
                            {
                                return JsonConvert.ToString((string)constantExpression.Value);
                            }
                            
                            if (constantExpression.Type == typeof(int) ||
                                constantExpression.Type == typeof(int?) ||
                                constantExpression.Type == typeof(long) ||
                                constantExpression.Type == typeof(long?) ||
                                constantExpression.Type == typeof(double) ||
                                constantExpression.Type == typeof(double?) ||
                                constantExpression.Type == typeof(float) ||
                                constantExpression.Type == typeof(float?) ||
                                constantExpression.Type == typeof(short) ||
                                constantExpression.Type == typeof(short?) ||
                                constantExpression.Type == typeof(byte?) ||
                                constantExpression.Type == typeof(byte) ||
                                constantExpression.Type == typeof(decimal) ||
                                constantExpression.Type == typeof(decimal?))
                            {
                                // Invariant culture keeps the decimal point a dot, so 1.5 stays
                                // 1.5 in any locale, and ToLower turns an exponent such as 1E+20
                                // into 1e+20.
                                return string.Format(CultureInfo.InvariantCulture, "{0}", constantExpression.Value).ToLower();
                            }
                                
                            if (constantExpression.Type == typeof(bool) ||
                                constantExpression.Type == typeof(bool?))
                            {
                                // Gives the JSON literals true and false instead of True and
                                // False.
                                return string.Format(CultureInfo.InvariantCulture, "{0}", constantExpression.Value).ToLower();
                            }

                            if (constantExpression.Type == typeof(DateTime) ||
                                constantExpression.Type == typeof(DateTime?))
                            {
                                var dateTime = (DateTime) constantExpression.Value;
                                // A value whose time of day is zero is sent as a bare yyyy-MM-dd
                                // date; any other value uses the round-trip "O" form with
                                // fractional seconds and the Kind suffix.
                                if (dateTime == dateTime.Date)
                                {
                                    return $"\"{dateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}\"";
                                }

                                return $"\"{dateTime.ToString("O", CultureInfo.InvariantCulture)}\"";
                            }

                            if (constantExpression.Type == typeof(DateTimeOffset) ||
                                constantExpression.Type == typeof(DateTimeOffset?))
                            {
                                var dateTime = (DateTimeOffset) constantExpression.Value;
                                // The "O" form keeps the offset, so the instant is sent without
                                // conversion.
                                return $"\"{dateTime.ToString("O", CultureInfo.InvariantCulture)}\"";
                            }

                            // Guids, enums, chars and other types are sent as quoted ToString
                            // text; an enum goes out by name.
                            return JsonConvert.ToString(string.Format("{0}", constantExpression.Value));
                    }
            }

            // For example, a bare parameter such as x => x, a conditional or an array index has no
            // mapping.
            throw new Exception($"Operands of type {e.GetType()} and nodeType {e.NodeType} not supported. ");
        }
    }

    internal static class ExpressionHelper
    {
        /// <summary>
        /// Performs evaluation and replacement of independent sub-trees
        /// </summary>
        /// <param name="expression">The root of the expression tree.</param>
        /// <param name="fnCanBeEvaluated">A function that decides whether a given expression node can be part of the local function.</param>
        /// <returns>A new tree with sub-trees evaluated and replaced.</returns>
        public static Expression PartialEval(Expression expression, Func<Expression, bool> fnCanBeEvaluated)
        {
            // Nominate runs first and returns the set of nodes that can run locally; Eval then
            // replaces the topmost of them in the same tree.
            return new SubtreeEvaluator(new Nominator(fnCanBeEvaluated).Nominate(expression)).Eval(expression);
        }

        /// <summary>
        /// Performs evaluation and replacement of independent sub-trees
        /// </summary>
        /// <param name="expression">The root of the expression tree.</param>
        /// <returns>A new tree with sub-trees evaluated and replaced.</returns>
        public static Expression PartialEval(Expression expression)
        {
            // Uses the default rule below: no parameter and no by-ref-like type.
            return PartialEval(expression, CanBeEvaluatedLocally);
        }

        /// <summary>
        /// Only nodes without the lambda parameter can run locally; anything that touches it must
        /// stay in the tree. A by-ref-like value such as a span cannot be boxed, so it stays too.
        /// </summary>
        private static bool CanBeEvaluatedLocally(Expression expression)
        {
            return expression.NodeType != ExpressionType.Parameter && !expression.Type.IsByRefLike;
        }

        /// <summary>
        /// Evaluates & replaces sub-trees when first candidate is reached (top-down)
        /// </summary>
        private class SubtreeEvaluator : ExpressionVisitor
        {
            /// <summary>
            /// Filled by Nominator. Expression does not override Equals, so lookups match node
            /// instances and the tree passed to Eval must be the one that was nominated.
            /// </summary>
            private readonly HashSet<Expression> candidates;

            internal SubtreeEvaluator(HashSet<Expression> candidates)
            {
                this.candidates = candidates;
            }

            internal Expression Eval(Expression exp)
            {
                return Visit(exp);
            }

            public override Expression Visit(Expression exp)
            {
                if (exp == null)
                {
                    return null;
                }

                // Replacing the first candidate met top-down means its children are never
                // evaluated on their own; the whole subtree becomes one constant.
                if (candidates.Contains(exp))
                {
                    return Evaluate(exp);
                }

                return base.Visit(exp);
            }

            private Expression Evaluate(Expression e)
            {
                if (e.NodeType == ExpressionType.Constant)
                {
                    // A constant is returned as it is, with no compile step.
                    return e;
                }

                // The subtree is wrapped in a parameterless lambda, compiled and invoked, so a
                // captured local read through a closure member becomes its current value. An
                // exception in that code surfaces here, wrapped by DynamicInvoke.
                var lambda = Expression.Lambda(e);
                var fn = lambda.Compile();
                // The constant keeps the subtree's static type, so an int? value stays int? and
                // typed comparisons still build.
                return Expression.Constant(fn.DynamicInvoke(null), e.Type);
            }
        }

        /// <summary>
        /// Performs bottom-up analysis to determine which nodes can possibly
        /// be part of an evaluated sub-tree.
        /// </summary>
        private class Nominator : ExpressionVisitor
        {
            /// <summary>
            /// Decides for each node, after its children, whether that node may run locally.
            /// </summary>
            private readonly Func<Expression, bool> fnCanBeEvaluated;
            private HashSet<Expression> candidates;
            /// <summary>
            /// Set when any node in the subtree being visited must stay in the tree; it then stops
            /// every ancestor from becoming a candidate.
            /// </summary>
            private bool cannotBeEvaluated;

            internal Nominator(Func<Expression, bool> fnCanBeEvaluated)
            {
                this.fnCanBeEvaluated = fnCanBeEvaluated;
            }

            internal HashSet<Expression> Nominate(Expression expression)
            {
                candidates = new HashSet<Expression>();
                Visit(expression);
                return candidates;
            }

            public override Expression Visit(Expression expression)
            {
                if (expression != null)
                {
                    // The parent's flag is saved and cleared so that this subtree is judged on its
                    // own nodes.
                    bool saveCannotBeEvaluated = cannotBeEvaluated;
                    cannotBeEvaluated = false;
                    // Children are visited first, so the flag shows whether any descendant was
                    // blocked before this node is judged.
                    base.Visit(expression);
                    // In x.Age > limit, the parameter x blocks x.Age and the > node, while limit
                    // and its closure object have no parameter and become candidates.
                    if (!cannotBeEvaluated)
                    {
                        if (fnCanBeEvaluated(expression))
                        {
                            candidates.Add(expression);
                        }
                        else
                        {
                            cannotBeEvaluated = true;
                        }
                    }

                    // OR-ing the saved flag back lets a blocked sibling still block the shared
                    // parent.
                    cannotBeEvaluated |= saveCannotBeEvaluated;
                }

                return expression;
            }
        }
    }
}
