// Replaces the SQL generation of EntityFramework6.Npgsql (not served by the package registries): PostgreSQL text
// from Entity Framework 6 command trees (queries, inserts, updates, deletes). Values go in as parameters, names are quoted.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using System.Text;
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
        public string From, Where, Order, Limit;
        public object Shape;
        public List<string> GroupBy;
        public bool Join, Projected, Grouped;
        public bool Plain => !Projected && !Grouped && Where == null && Order == null && Limit == null;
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
                case PrimitiveTypeKind.Int32: return "int4";
                case PrimitiveTypeKind.Decimal: return "numeric";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                default: return "text";
            }
        }

        public static NpgsqlDbType DbType(TypeUsage t)
        {
            switch (Kind(t))
            {
                case PrimitiveTypeKind.Boolean: return NpgsqlDbType.Boolean;
                case PrimitiveTypeKind.Int32: return NpgsqlDbType.Integer;
                case PrimitiveTypeKind.Decimal: return NpgsqlDbType.Numeric;
                case PrimitiveTypeKind.DateTime: return NpgsqlDbType.Timestamp;
                case PrimitiveTypeKind.Binary: return NpgsqlDbType.Bytea;
                default: return NpgsqlDbType.Text;
            }
        }

        public static object Norm(object v) => v ?? DBNull.Value;

        public string Generate(DbCommandTree tree)
        {
            switch (tree)
            {
                case DbQueryCommandTree q:
                    return ToSql(Rel(q.Query), out _);
                case DbInsertCommandTree i:
                    {
                        var es = Target(i.Target);
                        var sets = i.SetClauses.Cast<DbSetClause>().ToList();
                        return "INSERT INTO " + Table(es) + " (" + string.Join(", ", sets.Select(s => Sql(s.Property))) + ") VALUES ("
                            + string.Join(", ", sets.Select(s => Sql(s.Value))) + ")" + Returning(i.Returning);
                    }
                case DbUpdateCommandTree u:
                    {
                        var es = Target(u.Target);
                        var sets = u.SetClauses.Cast<DbSetClause>().Select(s => Sql(s.Property) + " = " + Sql(s.Value));
                        return "UPDATE " + Table(es) + " SET " + string.Join(", ", sets) + " WHERE " + Sql(u.Predicate) + Returning(u.Returning);
                    }
                case DbDeleteCommandTree d:
                    return "DELETE FROM " + Table(Target(d.Target)) + " WHERE " + Sql(d.Predicate);
                default: throw new NotSupportedException(tree.GetType().Name);
            }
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

        string Returning(DbExpression r)
        {
            if (r == null) return "";
            return " RETURNING " + string.Join(", ", ((Row)Val(r)).Select(p => p.Value + " AS " + Q(p.Key)));
        }

        string NewAlias() => "t" + ++aliases;

        // SELECT text of s; names gets the shape with column names in place of expressions.
        string ToSql(Sel s, out object names)
        {
            var cols = new List<string>();
            object Flatten(object v, string name)
            {
                if (v is Row r)
                {
                    var n = new Row();
                    foreach (var p in r) n.Add(p.Key, Flatten(p.Value, p.Key));
                    return n;
                }
                cols.Add(v + " AS " + Q(name));
                return name;
            }
            names = Flatten(s.Shape, "v");
            var b = new StringBuilder("SELECT ");
            b.Append(string.Join(", ", cols));
            if (s.From != null) b.Append(" FROM ").Append(s.From);
            if (s.Where != null) b.Append(" WHERE ").Append(s.Where);
            if (s.GroupBy != null && s.GroupBy.Count > 0) b.Append(" GROUP BY ").Append(string.Join(", ", s.GroupBy));
            if (s.Order != null) b.Append(" ORDER BY ").Append(s.Order);
            if (s.Limit != null) b.Append(" LIMIT ").Append(s.Limit);
            return b.ToString();
        }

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
                        var s = Input(x.Input, i => i.Grouped || i.Limit != null);
                        var w = Sql(x.Predicate);
                        s.Where = s.Where == null ? w : "(" + s.Where + ") AND " + w;
                        return s;
                    }
                case DbProjectExpression x:
                    {
                        var s = Input(x.Input, i => false);
                        s.Shape = Val(x.Projection);
                        s.Projected = true;
                        return s;
                    }
                case DbSortExpression x:
                    {
                        var s = Input(x.Input, i => i.Limit != null);
                        s.Order = OrderBy(x.SortOrder);
                        return s;
                    }
                case DbLimitExpression x:
                    {
                        var s = Rel(x.Argument);
                        if (s.Limit != null) s = Wrap(s);
                        s.Limit = Sql(x.Limit);
                        return s;
                    }
                case DbGroupByExpression x:
                    {
                        var s = Rel(x.Input.Expression);
                        if (s.Grouped || s.Limit != null) s = Wrap(s);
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
                        var kind = x.ExpressionKind == DbExpressionKind.InnerJoin ? " INNER JOIN " : " LEFT OUTER JOIN ";
                        return new Sel
                        {
                            From = l.From + kind + r.From + " ON " + Sql(x.JoinCondition), Join = true,
                            Shape = new Row { { x.Left.VariableName, l.Shape }, { x.Right.VariableName, r.Shape } }
                        };
                    }
                case DbUnionAllExpression x:
                    {
                        var sql = "(" + ToSql(Rel(x.Left), out var names) + ") UNION ALL (" + ToSql(Rel(x.Right), out _) + ")";
                        var a = NewAlias();
                        return new Sel { From = "(" + sql + ") AS " + a, Shape = Qualify(names, a) };
                    }
            }
            // Other relational nodes, such as Distinct, Skip and cross joins, throw in this stub;
            // the real generator translates them.
            throw new NotSupportedException("Entity Framework expression " + e.ExpressionKind);
        }

        string OrderBy(IEnumerable<DbSortClause> keys) =>
            string.Join(", ", keys.Select(k => Sql(k.Expression) + (k.Ascending ? " ASC NULLS FIRST" : " DESC NULLS LAST")));

        string Aggregate(DbFunctionAggregate a)
        {
            string f;
            switch (a.Function.Name)
            {
                case "Count": f = "count"; break;
                case "Sum": f = "sum"; break;
                // Only Count and Sum are translated here; the real generator also handles Min, Max
                // and Avg.
                default: throw new NotSupportedException("Aggregate " + a.Function.Name);
            }
            return "CAST(" + f + "(" + Sql(a.Arguments[0]) + ") AS " + CastType(a.ResultType) + ")";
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
                // pattern matching ignores case, as SQL Server's default collation does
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
            // Arithmetic expressions such as Plus and Minus reach this throw in the stub; the real
            // generator turns them into SQL operators.
            throw new NotSupportedException("Entity Framework expression " + e.ExpressionKind);
        }

        string Const(object v, TypeUsage t)
        {
            if (!dml)
                switch (v)
                {
                    case bool b: return b ? "TRUE" : "FALSE";
                    case int i: return i < 0 ? "(" + i.ToString(Inv) + ")" : i.ToString(Inv);
                }
            var p = new NpgsqlParameter("c" + Params.Count, DbType(t)) { Value = Norm(v) };
            Params.Add(p);
            return "@" + p.ParameterName;
        }

        string Function(DbFunctionExpression x)
        {
            var a = x.Arguments.Select(Sql).ToArray();
            if (x.Function.NamespaceName == "Edm")
                switch (x.Function.Name)
                {
                    case "IndexOf": return "strpos(" + a[1] + ", " + a[0] + ")";
                    case "ToLower": return "lower(" + a[0] + ")";
                }
            // Only IndexOf and ToLower are mapped; the real generator maps many more canonical
            // functions, such as ToUpper, Trim and Length.
            throw new NotSupportedException("Function " + x.Function.FullName);
        }
    }
}
