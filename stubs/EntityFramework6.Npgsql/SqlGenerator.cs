// Replaces the SQL generation of EntityFramework6.Npgsql (not served by the package registries): PostgreSQL text
// from Entity Framework 6 command trees (queries, inserts, updates, deletes). Values go in as parameters, names are quoted.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NpgsqlTypes;

namespace Npgsql
{
    // A row value: property name -> SQL expression (string) or nested Row.
    class Row : List<KeyValuePair<string, object>>
    {
        public void Add(string name, object value) => Add(new KeyValuePair<string, object>(name, value));
        public object this[string name] => this.First(p => p.Key == name).Value;
    }

    // One SELECT being built; relational nodes add to it while SQL allows, otherwise it becomes a derived table.
    class Sel
    {
        public string From, Where, Order, Offset, Limit;
        public object Shape;
        public List<string> GroupBy;
        public bool Join, Projected, Grouped, Distinct, Ties;
        public bool Plain => !Projected && !Grouped && !Distinct && Where == null && Order == null && Offset == null && Limit == null;
    }

    class SqlGenerator
    {
        readonly Dictionary<string, object> vars = new Dictionary<string, object>();
        public readonly List<NpgsqlParameter> Params = new List<NpgsqlParameter>();
        bool dml;
        int aliases;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static string Q(string id) => "\"" + id.Replace("\"", "\"\"") + "\"";
        public static string Table(EntitySetBase es) => Q(es.Schema ?? "dbo") + "." + Q(es.Table ?? es.Name);
        static PrimitiveTypeKind Kind(TypeUsage t) => ((PrimitiveType)t.EdmType).PrimitiveTypeKind;

        public static string CastType(TypeUsage t)
        {
            switch (Kind(t))
            {
                case PrimitiveTypeKind.Boolean: return "bool";
                case PrimitiveTypeKind.Byte: case PrimitiveTypeKind.SByte: case PrimitiveTypeKind.Int16: return "int2";
                case PrimitiveTypeKind.Int32: return "int4";
                case PrimitiveTypeKind.Int64: return "int8";
                case PrimitiveTypeKind.Single: return "float4";
                case PrimitiveTypeKind.Double: return "float8";
                case PrimitiveTypeKind.Decimal: return "numeric";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.DateTimeOffset: return "timestamptz";
                case PrimitiveTypeKind.Time: return "interval";
                case PrimitiveTypeKind.Guid: return "uuid";
                case PrimitiveTypeKind.Binary: return "bytea";
                default: return "text";
            }
        }

        public static NpgsqlDbType DbType(TypeUsage t)
        {
            switch (Kind(t))
            {
                case PrimitiveTypeKind.Boolean: return NpgsqlDbType.Boolean;
                case PrimitiveTypeKind.Byte: case PrimitiveTypeKind.SByte: case PrimitiveTypeKind.Int16: return NpgsqlDbType.Smallint;
                case PrimitiveTypeKind.Int32: return NpgsqlDbType.Integer;
                case PrimitiveTypeKind.Int64: return NpgsqlDbType.Bigint;
                case PrimitiveTypeKind.Single: return NpgsqlDbType.Real;
                case PrimitiveTypeKind.Double: return NpgsqlDbType.Double;
                case PrimitiveTypeKind.Decimal: return NpgsqlDbType.Numeric;
                case PrimitiveTypeKind.DateTime: return NpgsqlDbType.Timestamp;
                case PrimitiveTypeKind.DateTimeOffset: return NpgsqlDbType.TimestampTz;
                case PrimitiveTypeKind.Time: return NpgsqlDbType.Interval;
                case PrimitiveTypeKind.Guid: return NpgsqlDbType.Uuid;
                case PrimitiveTypeKind.Binary: return NpgsqlDbType.Bytea;
                default: return NpgsqlDbType.Text;
            }
        }

        public static object Norm(object v)
        {
            if (v == null) return DBNull.Value;
            if (v is Enum) v = Convert.ChangeType(v, Enum.GetUnderlyingType(v.GetType()));
            return v is byte || v is sbyte ? Convert.ToInt16(v) : v;
        }

        // The CLR types of the columns a result row is read into, in column order.
        public static void ClrTypes(TypeUsage t, List<Type> list)
        {
            if (t.EdmType is StructuralType st) foreach (var m in st.Members.OfType<EdmProperty>()) ClrTypes(m.TypeUsage, list);
            else list.Add((t.EdmType as PrimitiveType)?.ClrEquivalentType);
        }

        public string Generate(DbCommandTree tree, out Type[] types)
        {
            var list = new List<Type>();
            string sql;
            switch (tree)
            {
                case DbQueryCommandTree q:
                    ClrTypes(((CollectionType)q.Query.ResultType.EdmType).TypeUsage, list);
                    sql = ToSql(Rel(q.Query), out _);
                    break;
                case DbInsertCommandTree i:
                    {
                        var es = Target(i.Target);
                        var sets = i.SetClauses.Cast<DbSetClause>().ToList();
                        sql = "INSERT INTO " + Table(es) + (sets.Count == 0 ? " DEFAULT VALUES" :
                            " (" + string.Join(", ", sets.Select(s => Sql(s.Property))) + ") VALUES (" + string.Join(", ", sets.Select(s => Sql(s.Value))) + ")")
                            + Returning(i.Returning, list);
                        break;
                    }
                case DbUpdateCommandTree u:
                    {
                        var es = Target(u.Target);
                        var sets = u.SetClauses.Cast<DbSetClause>().Select(s => Sql(s.Property) + " = " + Sql(s.Value)).ToList();
                        if (sets.Count == 0) sets.Add(Q(es.ElementType.Members[0].Name) + " = " + Q(es.ElementType.Members[0].Name));
                        sql = "UPDATE " + Table(es) + " SET " + string.Join(", ", sets) + " WHERE " + Sql(u.Predicate) + Returning(u.Returning, list);
                        break;
                    }
                case DbDeleteCommandTree d:
                    sql = "DELETE FROM " + Table(Target(d.Target)) + " WHERE " + Sql(d.Predicate);
                    break;
                default: throw new NotSupportedException(tree.GetType().Name);
            }
            types = list.Count > 0 ? list.ToArray() : null;
            return sql;
        }

        EntitySetBase Target(DbExpressionBinding b)
        {
            dml = true;
            var es = ((DbScanExpression)b.Expression).Target;
            var row = new Row();
            foreach (var m in es.ElementType.Members.OfType<EdmProperty>()) row.Add(m.Name, Q(m.Name));
            vars[b.VariableName] = row;
            return es;
        }

        string Returning(DbExpression r, List<Type> types)
        {
            if (r == null) return "";
            ClrTypes(r.ResultType, types);
            return " RETURNING " + string.Join(", ", ((Row)Val(r)).Select(p => p.Value + " AS " + Q(p.Key)));
        }

        string NewAlias() => "t" + ++aliases;

        // SELECT text of s; names gets the shape with column names in place of expressions.
        string ToSql(Sel s, out object names)
        {
            var cols = new List<string>();
            var used = new HashSet<string>();
            object Flatten(object v, string name)
            {
                if (v is Row r)
                {
                    var n = new Row();
                    foreach (var p in r) n.Add(p.Key, Flatten(p.Value, p.Key));
                    return n;
                }
                var c = name;
                for (var i = cols.Count; c.Length > 60 || !used.Add(c); i++) c = "c" + i;
                cols.Add(v + " AS " + Q(c));
                return c;
            }
            names = Flatten(s.Shape, "v");
            if (cols.Count == 0) cols.Add("1 AS \"v\"");
            var b = new StringBuilder("SELECT ");
            if (s.Distinct) b.Append("DISTINCT ");
            b.Append(string.Join(", ", cols));
            if (s.From != null) b.Append(" FROM ").Append(s.From);
            if (s.Where != null) b.Append(" WHERE ").Append(s.Where);
            if (s.GroupBy != null && s.GroupBy.Count > 0) b.Append(" GROUP BY ").Append(string.Join(", ", s.GroupBy.Select(Key)));
            if (s.Order != null) b.Append(" ORDER BY ").Append(s.Order);
            if (s.Offset != null) b.Append(" OFFSET ").Append(s.Offset);
            if (s.Limit != null) b.Append(s.Ties ? " FETCH FIRST (" + s.Limit + ") ROWS WITH TIES" : " LIMIT " + s.Limit);
            return b.ToString();
        }

        // A bare integer in GROUP BY or ORDER BY would mean a column position.
        static string Key(string sql) => Regex.IsMatch(sql, @"^\(?-?\d+\)?$") ? "CAST(" + sql + " AS int4)" : sql;

        static object Qualify(object names, string alias)
        {
            if (!(names is Row r)) return alias + "." + Q((string)names);
            var n = new Row();
            foreach (var p in r) n.Add(p.Key, Qualify(p.Value, alias));
            return n;
        }

        Sel Wrap(Sel s)
        {
            var a = NewAlias();
            var sql = ToSql(s, out var names);
            return new Sel { From = "(" + sql + ") AS " + a, Shape = Qualify(names, a) };
        }

        // s as an item of a FROM list.
        Sel Item(Sel s)
        {
            if (!s.Plain) return Wrap(s);
            if (s.Join) { s.From = "(" + s.From + ")"; s.Join = false; }
            return s;
        }

        Sel Input(DbExpressionBinding b, Func<Sel, bool> mustWrap)
        {
            var s = Rel(b.Expression);
            if (mustWrap(s)) s = Wrap(s);
            vars[b.VariableName] = s.Shape;
            return s;
        }

        Sel Rel(DbExpression e)
        {
            switch (e)
            {
                case DbScanExpression x:
                    {
                        var a = NewAlias();
                        var row = new Row();
                        foreach (var m in x.Target.ElementType.Members.OfType<EdmProperty>()) row.Add(m.Name, a + "." + Q(m.Name));
                        return new Sel { From = Table(x.Target) + " AS " + a, Shape = row };
                    }
                case DbFilterExpression x:
                    {
                        var s = Input(x.Input, i => i.Grouped || i.Distinct || i.Offset != null || i.Limit != null);
                        var w = Sql(x.Predicate);
                        s.Where = s.Where == null ? w : "(" + s.Where + ") AND " + w;
                        return s;
                    }
                case DbProjectExpression x:
                    {
                        var s = Input(x.Input, i => i.Distinct);
                        s.Shape = Val(x.Projection);
                        s.Projected = true;
                        return s;
                    }
                case DbSortExpression x:
                    {
                        var s = Input(x.Input, i => i.Distinct || i.Offset != null || i.Limit != null);
                        s.Order = OrderBy(x.SortOrder);
                        return s;
                    }
                case DbSkipExpression x:
                    {
                        var s = Input(x.Input, i => i.Distinct || i.Offset != null || i.Limit != null);
                        s.Order = OrderBy(x.SortOrder);
                        s.Offset = Sql(x.Count);
                        return s;
                    }
                case DbLimitExpression x:
                    {
                        var s = Rel(x.Argument);
                        if (s.Limit != null) s = Wrap(s);
                        s.Limit = Sql(x.Limit);
                        s.Ties = x.WithTies;
                        return s;
                    }
                case DbDistinctExpression x:
                    {
                        var s = Rel(x.Argument);
                        if (s.Offset != null || s.Limit != null) s = Wrap(s);
                        s.Order = null;
                        s.Distinct = true;
                        return s;
                    }
                case DbGroupByExpression x:
                    {
                        var s = Rel(x.Input.Expression);
                        if (s.Grouped || s.Distinct || s.Offset != null || s.Limit != null) s = Wrap(s);
                        vars[x.Input.VariableName] = vars[x.Input.GroupVariableName] = s.Shape;
                        var props = ((RowType)((CollectionType)x.ResultType.EdmType).TypeUsage.EdmType).Properties;
                        var row = new Row();
                        s.GroupBy = x.Keys.Select(Sql).ToList();
                        for (var i = 0; i < s.GroupBy.Count; i++) row.Add(props[i].Name, s.GroupBy[i]);
                        for (var i = 0; i < x.Aggregates.Count; i++) row.Add(props[s.GroupBy.Count + i].Name, Aggregate((DbFunctionAggregate)x.Aggregates[i]));
                        s.Shape = row;
                        s.Order = null;
                        s.Grouped = s.Projected = true;
                        return s;
                    }
                case DbJoinExpression x:
                    {
                        var l = Item(Rel(x.Left.Expression));
                        var r = Item(Rel(x.Right.Expression));
                        vars[x.Left.VariableName] = l.Shape;
                        vars[x.Right.VariableName] = r.Shape;
                        var kind = x.ExpressionKind == DbExpressionKind.InnerJoin ? " INNER JOIN "
                            : x.ExpressionKind == DbExpressionKind.LeftOuterJoin ? " LEFT OUTER JOIN " : " FULL OUTER JOIN ";
                        return new Sel
                        {
                            From = l.From + kind + r.From + " ON " + Sql(x.JoinCondition), Join = true,
                            Shape = new Row { { x.Left.VariableName, l.Shape }, { x.Right.VariableName, r.Shape } }
                        };
                    }
                case DbCrossJoinExpression x:
                    {
                        var row = new Row();
                        var from = new List<string>();
                        foreach (var b in x.Inputs)
                        {
                            var s = Item(Rel(b.Expression));
                            vars[b.VariableName] = s.Shape;
                            row.Add(b.VariableName, s.Shape);
                            from.Add(s.From);
                        }
                        return new Sel { From = string.Join(" CROSS JOIN ", from), Join = true, Shape = row };
                    }
                case DbApplyExpression x:
                    {
                        var l = Item(Rel(x.Input.Expression));
                        vars[x.Input.VariableName] = l.Shape;
                        var r = Rel(x.Apply.Expression);
                        var from = r.From;
                        if (!r.Plain || r.Join) { r = Wrap(r); from = "LATERAL " + r.From; }
                        return new Sel
                        {
                            From = l.From + (x.ExpressionKind == DbExpressionKind.CrossApply ? " CROSS JOIN " + from : " LEFT OUTER JOIN " + from + " ON TRUE"),
                            Join = true, Shape = new Row { { x.Input.VariableName, l.Shape }, { x.Apply.VariableName, r.Shape } }
                        };
                    }
                case DbBinaryExpression x when x is DbUnionAllExpression || x is DbIntersectExpression || x is DbExceptExpression:
                    {
                        var op = x is DbUnionAllExpression ? " UNION ALL " : x is DbIntersectExpression ? " INTERSECT " : " EXCEPT ";
                        var sql = "(" + ToSql(Rel(x.Left), out var names) + ")" + op + "(" + ToSql(Rel(x.Right), out _) + ")";
                        var a = NewAlias();
                        return new Sel { From = "(" + sql + ") AS " + a, Shape = Qualify(names, a) };
                    }
                case DbNewInstanceExpression x when x.ResultType.EdmType is CollectionType ct:
                    {
                        var parts = x.Arguments.Select(v => ToSql(new Sel { Shape = Val(v) }, out _)).ToList();
                        if (parts.Count == 0) parts.Add("SELECT CAST(NULL AS " + CastType(ct.TypeUsage) + ") AS \"v\" WHERE FALSE");
                        var a = NewAlias();
                        return new Sel { From = "(" + string.Join(" UNION ALL ", parts) + ") AS " + a, Shape = Qualify(ct.TypeUsage.EdmType is RowType rt ? (object)Names(rt) : "v", a) };
                    }
            }
            throw new NotSupportedException("Entity Framework expression " + e.ExpressionKind);
        }

        static Row Names(RowType rt)
        {
            var r = new Row();
            foreach (var p in rt.Properties) r.Add(p.Name, p.Name);
            return r;
        }

        string OrderBy(IEnumerable<DbSortClause> keys) =>
            string.Join(", ", keys.Select(k => Key(Sql(k.Expression)) + (k.Ascending ? " ASC NULLS FIRST" : " DESC NULLS LAST")));

        string Aggregate(DbFunctionAggregate a)
        {
            string f;
            switch (a.Function.Name)
            {
                case "Count": case "BigCount": f = "count"; break;
                case "Sum": f = "sum"; break;
                case "Min": f = "min"; break;
                case "Max": f = "max"; break;
                case "Avg": f = "avg"; break;
                default: throw new NotSupportedException("Aggregate " + a.Function.Name);
            }
            var arg = a.Arguments.Count == 0 ? "*" : Sql(a.Arguments[0]);
            return "CAST(" + f + "(" + (a.Distinct ? "DISTINCT " : "") + arg + ") AS " + CastType(a.ResultType) + ")";
        }

        object Val(DbExpression e)
        {
            switch (e)
            {
                case DbVariableReferenceExpression x: return vars[x.VariableName];
                case DbPropertyExpression x: return ((Row)Val(x.Instance))[x.Property.Name];
                case DbNewInstanceExpression x when x.ResultType.EdmType is RowType rt:
                    {
                        var row = new Row();
                        for (var i = 0; i < x.Arguments.Count; i++) row.Add(rt.Properties[i].Name, Val(x.Arguments[i]));
                        return row;
                    }
            }
            return Scalar(e);
        }

        string Sql(DbExpression e) => Val(e) as string ?? throw new NotSupportedException("Row value where a single value is needed");

        static string Op(DbExpressionKind k)
        {
            switch (k)
            {
                case DbExpressionKind.Equals: return " = ";
                case DbExpressionKind.NotEquals: return " <> ";
                case DbExpressionKind.LessThan: return " < ";
                case DbExpressionKind.LessThanOrEquals: return " <= ";
                case DbExpressionKind.GreaterThan: return " > ";
                case DbExpressionKind.GreaterThanOrEquals: return " >= ";
                case DbExpressionKind.Plus: return " + ";
                case DbExpressionKind.Minus: return " - ";
                case DbExpressionKind.Multiply: return " * ";
                case DbExpressionKind.Divide: return " / ";
                case DbExpressionKind.Modulo: return " % ";
            }
            throw new NotSupportedException(k.ToString());
        }

        string Scalar(DbExpression e)
        {
            switch (e)
            {
                case DbConstantExpression x: return Const(x.Value, x.ResultType);
                case DbNullExpression x: return "CAST(NULL AS " + CastType(x.ResultType) + ")";
                case DbParameterReferenceExpression x: return "@" + x.ParameterName;
                case DbComparisonExpression x: return "(" + Sql(x.Left) + Op(x.ExpressionKind) + Sql(x.Right) + ")";
                case DbArithmeticExpression x:
                    return x.ExpressionKind == DbExpressionKind.UnaryMinus ? "(-" + Sql(x.Arguments[0]) + ")"
                        : "(" + Sql(x.Arguments[0]) + Op(x.ExpressionKind) + Sql(x.Arguments[1]) + ")";
                case DbAndExpression x: return "(" + Sql(x.Left) + " AND " + Sql(x.Right) + ")";
                case DbOrExpression x: return "(" + Sql(x.Left) + " OR " + Sql(x.Right) + ")";
                case DbNotExpression x: return "(NOT " + Sql(x.Argument) + ")";
                case DbIsNullExpression x:
                    {
                        var v = Val(x.Argument);
                        var cols = new List<string>();
                        void Leaves(object o) { if (o is Row r) foreach (var p in r) Leaves(p.Value); else cols.Add((string)o); }
                        Leaves(v);
                        return "(" + string.Join(" AND ", cols.Select(c => c + " IS NULL")) + ")";
                    }
                case DbLikeExpression x:
                    return "(" + Sql(x.Argument) + " ILIKE " + Sql(x.Pattern) + (x.Escape is DbNullExpression ? "" : " ESCAPE " + Sql(x.Escape)) + ")";
                case DbCaseExpression x:
                    {
                        var b = new StringBuilder("CASE");
                        for (var i = 0; i < x.When.Count; i++) b.Append(" WHEN ").Append(Sql(x.When[i])).Append(" THEN ").Append(Sql(x.Then[i]));
                        return b.Append(" ELSE ").Append(Sql(x.Else)).Append(" END").ToString();
                    }
                case DbCastExpression x: return "CAST(" + Sql(x.Argument) + " AS " + CastType(x.ResultType) + ")";
                case DbElementExpression x: return "(" + ToSql(Rel(x.Argument), out _) + ")";
                case DbIsEmptyExpression x: return "(NOT EXISTS (" + ToSql(Rel(x.Argument), out _) + "))";
                case DbFunctionExpression x: return Function(x);
            }
            throw new NotSupportedException("Entity Framework expression " + e.ExpressionKind);
        }

        string Const(object v, TypeUsage t)
        {
            if (!dml)
                switch (v)
                {
                    case bool b: return b ? "TRUE" : "FALSE";
                    case int i: return i < 0 ? "(" + i.ToString(Inv) + ")" : i.ToString(Inv);
                    case short _: case long _: case decimal _: case double _: case float _:
                        return "CAST(" + ((IFormattable)v).ToString(v is double || v is float ? "R" : null, Inv) + " AS " + CastType(t) + ")";
                }
            var p = new NpgsqlParameter("c" + Params.Count, DbType(t)) { Value = Norm(v) };
            Params.Add(p);
            return "@" + p.ParameterName;
        }

        string Function(DbFunctionExpression x)
        {
            var a = x.Arguments.Select(Sql).ToArray();
            // date parts and truncation read a timestamp (a "date" column is cast to one)
            string D(int i) => Kind(x.Arguments[i].ResultType) == PrimitiveTypeKind.DateTime ? "CAST(" + a[i] + " AS timestamp)" : a[i];
            string Part(string p) => "CAST(date_part('" + p + "', " + D(0) + ") AS int4)";
            string Add(string unit) => "(" + a[0] + " + " + a[1] + " * INTERVAL '1 " + unit + "')";
            string Diff(string unit, int secs) => "CAST(floor(date_part('epoch', date_trunc('" + unit + "', " + D(1) + ") - date_trunc('" + unit + "', " + D(0) + ")) / " + secs + ") AS int4)";
            string Call(string f) => f + "(" + string.Join(", ", a) + ")";
            if (x.Function.NamespaceName != "Edm") return Call(x.Function.Name);
            switch (x.Function.Name)
            {
                case "Concat": return "(" + a[0] + " || " + a[1] + ")";
                // pattern matching ignores case, as SQL Server's default collation does
                case "Contains": return "(strpos(lower(" + a[0] + "), lower(" + a[1] + ")) > 0)";
                case "StartsWith": return "starts_with(lower(" + a[0] + "), lower(" + a[1] + "))";
                case "EndsWith": return "(right(lower(" + a[0] + "), char_length(" + a[1] + ")) = lower(" + a[1] + "))";
                case "IndexOf": return "strpos(" + a[1] + ", " + a[0] + ")";
                case "Length": return Call("char_length");
                case "ToLower": return Call("lower");
                case "ToUpper": return Call("upper");
                case "Trim": return Call("btrim");
                case "LTrim": return Call("ltrim");
                case "RTrim": return Call("rtrim");
                case "Substring": return Call("substr");
                case "Left": return Call("left");
                case "Right": return Call("right");
                case "Replace": return Call("replace");
                case "Reverse": return Call("reverse");
                case "Year": return Part("year");
                case "Month": return Part("month");
                case "Day": return Part("day");
                case "Hour": return Part("hour");
                case "Minute": return Part("minute");
                case "DayOfYear": return Part("doy");
                case "Second": return "CAST(floor(date_part('second', " + D(0) + ")) AS int4)";
                case "Millisecond": return "(CAST(floor(date_part('milliseconds', " + D(0) + ")) AS int4) % 1000)";
                case "CurrentDateTime": return "LOCALTIMESTAMP";
                case "CurrentUtcDateTime": return "(now() AT TIME ZONE 'UTC')";
                case "CurrentDateTimeOffset": return "now()";
                case "TruncateTime": return "date_trunc('day', " + D(0) + ")";
                case "AddYears": return Add("year");
                case "AddMonths": return Add("month");
                case "AddDays": return Add("day");
                case "AddHours": return Add("hour");
                case "AddMinutes": return Add("minute");
                case "AddSeconds": return Add("second");
                case "AddMilliseconds": return Add("millisecond");
                case "DiffDays": return "(CAST(" + a[1] + " AS date) - CAST(" + a[0] + " AS date))";
                case "DiffHours": return Diff("hour", 3600);
                case "DiffMinutes": return Diff("minute", 60);
                case "DiffSeconds": return Diff("second", 1);
                case "Abs": return Call("abs");
                case "Ceiling": return Call("ceil");
                case "Floor": return Call("floor");
                case "Power": return Call("power");
                case "Round": case "Truncate":
                    var f = x.Function.Name == "Round" ? "round(" : "trunc(";
                    return a.Length == 1 ? f + a[0] + ")" : "CAST(" + f + "CAST(" + a[0] + " AS numeric), " + a[1] + ") AS " + CastType(x.ResultType) + ")";
                case "NewGuid": return "gen_random_uuid()";
            }
            throw new NotSupportedException("Function " + x.Function.FullName);
        }
    }
}
