// Replaces EntityFramework6.Npgsql's NpgsqlServices (the package is not served by the package registries): the Entity
// Framework 6 provider for PostgreSQL on Npgsql 4 — commands from command trees, and creating, finding and dropping databases.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using System.Text;

namespace Npgsql
{
    public class NpgsqlServices : DbProviderServices
    {
        public static NpgsqlServices Instance { get; } = new NpgsqlServices();
        static readonly Lazy<NpgsqlProviderManifest> manifest = new Lazy<NpgsqlProviderManifest>(() => new NpgsqlProviderManifest());

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var gen = new SqlGenerator();
            var sql = gen.Generate(commandTree, out var types);
            foreach (var p in commandTree.Parameters) gen.Params.Add(new NpgsqlParameter(p.Key, SqlGenerator.DbType(p.Value)));
            return new NpgsqlCommandDefinition(sql, gen.Params, types);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection) => "15";

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => manifest.Value;

        protected override void SetDbParameterValue(DbParameter parameter, TypeUsage parameterType, object value) =>
            parameter.Value = SqlGenerator.Norm(value);

        // A connection to the server's "postgres" database, with the credentials of the given connection.
        static NpgsqlConnection Admin(DbConnection connection, out string database)
        {
            var b = new NpgsqlConnectionStringBuilder(connection.ConnectionString);
            database = b.Database;
            b.Database = "postgres";
            b.Pooling = false;
            var c = ((NpgsqlConnection)connection).CloneWith(b.ConnectionString);
            c.Open();
            return c;
        }

        static void Execute(NpgsqlConnection c, string sql, int? timeout)
        {
            using (var cmd = new NpgsqlCommand(sql, c))
            {
                if (timeout.HasValue) cmd.CommandTimeout = timeout.Value;
                cmd.ExecuteNonQuery();
            }
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            using (var c = Admin(connection, out var db))
            using (var cmd = new NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = @n", c))
            {
                cmd.Parameters.AddWithValue("n", db);
                return cmd.ExecuteScalar() != null;
            }
        }

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            using (var c = Admin(connection, out var db)) Execute(c, "CREATE DATABASE " + SqlGenerator.Q(db), commandTimeout);
            using (var c = ((NpgsqlConnection)connection).CloneWith(connection.ConnectionString))
            {
                c.Open();
                Execute(c, DbCreateDatabaseScript(null, storeItemCollection), commandTimeout);
            }
        }

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            NpgsqlConnection.ClearPool((NpgsqlConnection)connection);
            using (var c = Admin(connection, out var db)) Execute(c, "DROP DATABASE IF EXISTS " + SqlGenerator.Q(db) + " WITH (FORCE)", commandTimeout);
        }

        static string ColumnType(TypeUsage t)
        {
            var name = t.EdmType.Name;
            if (name == "varchar" && NpgsqlProviderManifest.Facet(t, "MaxLength") is int n) return "varchar(" + n + ")";
            if (name == "numeric" && NpgsqlProviderManifest.Facet(t, "Precision") is byte p)
                return "numeric(" + p + "," + (NpgsqlProviderManifest.Facet(t, "Scale") as byte? ?? 0) + ")";
            return name;
        }

        static string Name(string prefix, string name) => (prefix + name).Length > 63 ? (prefix + name).Substring(0, 63) : prefix + name;

        protected override string DbCreateDatabaseScript(string providerManifestToken, StoreItemCollection storeItemCollection)
        {
            var sets = storeItemCollection.GetItems<EntityContainer>().SelectMany(c => c.BaseEntitySets).ToList();
            var b = new StringBuilder();
            foreach (var schema in sets.OfType<EntitySet>().Select(s => s.Schema ?? "dbo").Distinct())
                b.Append("CREATE SCHEMA IF NOT EXISTS ").Append(SqlGenerator.Q(schema)).Append(";\n");
            foreach (var es in sets.OfType<EntitySet>())
            {
                var cols = es.ElementType.Properties.Select(p =>
                {
                    var identity = p.StoreGeneratedPattern == StoreGeneratedPattern.Identity;
                    var type = ColumnType(p.TypeUsage);
                    return SqlGenerator.Q(p.Name) + " " + type
                        + (identity && type.StartsWith("int") ? " GENERATED BY DEFAULT AS IDENTITY" : identity && type == "uuid" ? " DEFAULT gen_random_uuid()" : "")
                        + (p.Nullable ? " NULL" : " NOT NULL");
                }).ToList();
                cols.Add("CONSTRAINT " + SqlGenerator.Q(Name("PK_", es.Table ?? es.Name)) + " PRIMARY KEY ("
                    + string.Join(", ", es.ElementType.KeyMembers.Select(k => SqlGenerator.Q(k.Name))) + ")");
                b.Append("CREATE TABLE ").Append(SqlGenerator.Table(es)).Append(" (").Append(string.Join(", ", cols)).Append(");\n");
            }
            foreach (var a in sets.OfType<AssociationSet>())
            {
                var rc = a.ElementType.Constraint;
                if (rc == null) continue;
                var principal = a.AssociationSetEnds[rc.FromRole.Name].EntitySet;
                var dependent = a.AssociationSetEnds[rc.ToRole.Name].EntitySet;
                b.Append("ALTER TABLE ").Append(SqlGenerator.Table(dependent)).Append(" ADD CONSTRAINT ").Append(SqlGenerator.Q(Name("FK_", a.Name)))
                    .Append(" FOREIGN KEY (").Append(string.Join(", ", rc.ToProperties.Select(p => SqlGenerator.Q(p.Name))))
                    .Append(") REFERENCES ").Append(SqlGenerator.Table(principal))
                    .Append(" (").Append(string.Join(", ", rc.FromProperties.Select(p => SqlGenerator.Q(p.Name)))).Append(")")
                    .Append(((AssociationEndMember)rc.FromRole).DeleteBehavior == OperationAction.Cascade ? " ON DELETE CASCADE" : "").Append(";\n");
            }
            return b.ToString();
        }
    }

    class NpgsqlCommandDefinition : DbCommandDefinition
    {
        readonly string sql;
        readonly List<NpgsqlParameter> parameters;
        readonly Type[] types;

        public NpgsqlCommandDefinition(string sql, List<NpgsqlParameter> parameters, Type[] types)
        {
            this.sql = sql;
            this.parameters = parameters;
            this.types = types;
        }

        public override DbCommand CreateCommand()
        {
            var c = new BufferedCommand(types) { CommandText = sql };
            foreach (var p in parameters) c.Inner.Parameters.Add(p.Clone());
            return c;
        }
    }

    // Npgsql has no multiple active result sets: each reader is read to the end at once, so the connection is free
    // for the next command while the caller still walks the rows.
    class BufferedCommand : DbCommand
    {
        internal readonly NpgsqlCommand Inner = new NpgsqlCommand();
        readonly Type[] types;

        public BufferedCommand(Type[] types) { this.types = types; }

        public override string CommandText { get => Inner.CommandText; set => Inner.CommandText = value; }
        public override int CommandTimeout { get => Inner.CommandTimeout; set => Inner.CommandTimeout = value; }
        public override CommandType CommandType { get => Inner.CommandType; set => Inner.CommandType = value; }
        public override bool DesignTimeVisible { get => Inner.DesignTimeVisible; set => Inner.DesignTimeVisible = value; }
        public override UpdateRowSource UpdatedRowSource { get => Inner.UpdatedRowSource; set => Inner.UpdatedRowSource = value; }
        protected override DbConnection DbConnection { get => Inner.Connection; set => Inner.Connection = (NpgsqlConnection)value; }
        protected override DbParameterCollection DbParameterCollection => Inner.Parameters;
        protected override DbTransaction DbTransaction { get => Inner.Transaction; set => Inner.Transaction = (NpgsqlTransaction)value; }
        public override void Cancel() => Inner.Cancel();
        public override int ExecuteNonQuery() => Inner.ExecuteNonQuery();
        public override object ExecuteScalar() => Inner.ExecuteScalar();
        public override void Prepare() => Inner.Prepare();
        protected override DbParameter CreateDbParameter() => Inner.CreateParameter();

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            using (var r = Inner.ExecuteReader(behavior)) return new BufferedReader(r, types);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    class BufferedReader : DbDataReader
    {
        class Result { public string[] Names, DbTypes; public Type[] Types; public List<object[]> Rows = new List<object[]>(); }
        readonly List<Result> results = new List<Result>();
        readonly int affected;
        int current, row = -1;
        bool closed;

        // Values are turned into the CLR types the command expects (e.g. count() gives int8 where EF reads an int).
        public BufferedReader(DbDataReader r, Type[] expected)
        {
            do
            {
                var res = new Result { Names = new string[r.FieldCount], DbTypes = new string[r.FieldCount], Types = new Type[r.FieldCount] };
                for (var i = 0; i < r.FieldCount; i++)
                {
                    res.Names[i] = r.GetName(i);
                    res.DbTypes[i] = r.GetDataTypeName(i);
                    res.Types[i] = results.Count == 0 && expected != null && i < expected.Length && expected[i] != null ? expected[i] : r.GetFieldType(i);
                }
                while (r.Read())
                {
                    var values = new object[r.FieldCount];
                    r.GetValues(values);
                    for (var i = 0; i < values.Length; i++)
                        if (values[i] is DateTime d && res.Types[i] == typeof(DateTimeOffset)) values[i] = new DateTimeOffset(d);
                        else if (!(values[i] is DBNull) && values[i].GetType() != res.Types[i] && values[i] is IConvertible)
                            values[i] = Convert.ChangeType(values[i], res.Types[i], System.Globalization.CultureInfo.InvariantCulture);
                    res.Rows.Add(values);
                }
                results.Add(res);
            } while (r.NextResult());
            affected = r.RecordsAffected;
        }

        Result Cur => results[current];
        object[] Values => Cur.Rows[row];

        public override bool Read() => ++row < Cur.Rows.Count;
        public override bool NextResult()
        {
            if (current + 1 >= results.Count) return false;
            current++;
            row = -1;
            return true;
        }
        public override void Close() => closed = true;
        public override bool IsClosed => closed;
        public override int Depth => 0;
        public override int RecordsAffected => affected;
        public override bool HasRows => Cur.Rows.Count > 0;
        public override int FieldCount => Cur.Names.Length;
        public override string GetName(int ordinal) => Cur.Names[ordinal];
        public override string GetDataTypeName(int ordinal) => Cur.DbTypes[ordinal];
        public override Type GetFieldType(int ordinal) => Cur.Types[ordinal];
        public override int GetOrdinal(string name)
        {
            var i = Array.IndexOf(Cur.Names, name);
            if (i < 0) i = Array.FindIndex(Cur.Names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (i < 0) throw new IndexOutOfRangeException(name);
            return i;
        }
        public override object GetValue(int ordinal) => Values[ordinal];
        public override int GetValues(object[] values)
        {
            var n = Math.Min(values.Length, FieldCount);
            Array.Copy(Values, values, n);
            return n;
        }
        public override bool IsDBNull(int ordinal) => Values[ordinal] is DBNull;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal));
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal));
        public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal));
        public override DateTime GetDateTime(int ordinal) => Convert.ToDateTime(GetValue(ordinal));
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal));
        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal));
        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal));
        public override Guid GetGuid(int ordinal) => (Guid)GetValue(ordinal);
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal));
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal));
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal));
        public override string GetString(int ordinal) => (string)GetValue(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var data = (byte[])GetValue(ordinal);
            if (buffer == null) return data.Length;
            var n = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            Array.Copy(data, dataOffset, buffer, bufferOffset, n);
            return n;
        }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            var data = ((string)GetValue(ordinal)).ToCharArray();
            if (buffer == null) return data.Length;
            var n = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            Array.Copy(data, dataOffset, buffer, bufferOffset, n);
            return n;
        }
        public override System.Collections.IEnumerator GetEnumerator() => new DbEnumerator(this);
        public override DataTable GetSchemaTable() => throw new NotSupportedException();
    }
}
