// Stand-in for the framework's database layer (Telvovio.Support.Database, Telvovio.Support.Query):
// a PostgreSQL connection in a transaction, SQL with ? placeholders, DTO mapping, insert-or-update
// and the stored-procedure base of the generated wrappers.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Npgsql;
using NpgsqlTypes;
using Telvovio.General;
using Telvovio.General.ApplicationServer;
using Telvovio.Support.Query;

namespace Telvovio.Support.Database
{
    /// <summary>A connection with an open transaction, both started on first use.</summary>
    public class GDatabase : IDisposable
    {
        private readonly string connectionString;
        private NpgsqlConnection connection;
        private NpgsqlTransaction transaction;

        public GDatabase(string connectionString) { this.connectionString = connectionString; }

        public GSqlQuery SQL { get { return new GSqlQuery(this); } }

        /// <summary>A command whose parameters @p0, @p1 ... take the given values in order.</summary>
        internal NpgsqlCommand Command(string sql, IEnumerable<object> args)
        {
            if (connection == null)
            {
                connection = new NpgsqlConnection(connectionString);
                connection.Open();
            }
            if (transaction == null)
                transaction = connection.BeginTransaction();
            NpgsqlCommand command = new NpgsqlCommand(sql, connection, transaction);
            foreach (object arg in args)
                command.Parameters.Add(Parameter("p" + command.Parameters.Count, arg));
            return command;
        }

        private static NpgsqlParameter Parameter(string name, object arg)
        {
            if (!(arg is IGDbType))
                return new NpgsqlParameter(name, arg ?? DBNull.Value);
            NpgsqlDbType type = arg is GInt16 ? NpgsqlDbType.Smallint : arg is GInt32 ? NpgsqlDbType.Integer
                : arg is GDateTime ? NpgsqlDbType.Timestamp : NpgsqlDbType.Text;
            return new NpgsqlParameter(name, type) { Value = ((IGDbType)arg).DbValue ?? DBNull.Value };
        }

        public void Commit()
        {
            transaction?.Commit();
            transaction = null;
        }

        public void Rollback()
        {
            transaction?.Rollback();
            transaction = null;
        }

        public void Dispose()
        {
            transaction?.Dispose();
            transaction = null;
            connection?.Dispose();
            connection = null;
        }

        /// <summary>Fills a new T from the current row: each column sets the property of its name.</summary>
        internal static T Read<T>(IDataRecord record) where T : new()
        {
            T dto = new T();
            for (int i = 0; i < record.FieldCount; i++)
            {
                PropertyInfo property = typeof(T).GetProperty(record.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property != null)
                    property.SetValue(dto, ToProperty(property.PropertyType, record.GetValue(i)));
            }
            return dto;
        }

        private static object ToProperty(Type type, object value)
        {
            if (typeof(IGDbType).IsAssignableFrom(type))
            {
                IGDbType dbValue = (IGDbType)Activator.CreateInstance(type);
                dbValue.DbValue = value;
                return dbValue;
            }
            return value is DBNull ? null : Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type);
        }
    }

    /// <summary>Updates the row of its keys, or inserts it when there is none.</summary>
    public class GInsertUpdateBuilder
    {
        private readonly List<KeyValuePair<string, IGDbType>> keys = new List<KeyValuePair<string, IGDbType>>();
        private readonly List<KeyValuePair<string, IGDbType>> values = new List<KeyValuePair<string, IGDbType>>();

        public void AddKey(string column, IGDbType value) { keys.Add(new KeyValuePair<string, IGDbType>(column, value)); }

        public void Add(string column, IGDbType value) { values.Add(new KeyValuePair<string, IGDbType>(column, value)); }

        public void RunInsertOrUpdate(GDatabase database, string table, bool insertWhenMissing)
        {
            List<object> args = new List<object>();
            string set = string.Join(", ", values.Select(v => v.Key + " = " + Next(args, v.Value)));
            string where = string.Join(" AND ", keys.Select(k => k.Key + " = " + Next(args, k.Value)));
            int updated = values.Count == 0 ? 0 : database.Command("UPDATE " + table + " SET " + set + " WHERE " + where, args).ExecuteNonQuery();
            if (updated == 0 && insertWhenMissing)
            {
                var all = keys.Concat(values).ToList();
                args.Clear();
                string placeholders = string.Join(", ", all.Select(c => Next(args, c.Value)));
                database.Command("INSERT INTO " + table + " (" + string.Join(", ", all.Select(c => c.Key)) + ") VALUES (" + placeholders + ")", args).ExecuteNonQuery();
            }
        }

        private static string Next(List<object> args, object value)
        {
            args.Add(value);
            return "@p" + (args.Count - 1);
        }
    }

    /// <summary>
    /// Base of the stored-procedure wrappers: runs the database function owner.procedure with the
    /// in-parameters named by their SourceColumn and reads the out-parameters by theirs.
    /// </summary>
    public class GSpgLogicGinBase
    {
        private readonly GDatabase database;
        private string procedure;
        private IGDbType[] inParams = new IGDbType[0];
        private IGDbType[] outParams = new IGDbType[0];

        protected string csOwnerName;
        protected string csPackageName;
        protected string csProcedureName;

        public GSpgLogicGinBase(GDatabase database) { this.database = database; }

        public string OwnerName { get { return csOwnerName; } }
        public string PackageName { get { return csPackageName; } }
        public string ProcedureName { get { return csProcedureName; } }
        public GSessionInfo SessionInfo { get { return new GServerContext().GetSessionInfo(); } }

        public GInt32 GinErrCode { get; set; } = new GInt32 { SourceColumn = "v_err_code" };
        public GInt32 GinSqlErr { get; set; } = new GInt32 { SourceColumn = "v_sql_err" };
        public GInt32 GinIsamErr { get; set; } = new GInt32 { SourceColumn = "v_isam_err" };
        public GString GinTxtErr { get; set; } = new GString { SourceColumn = "v_err_txt" };
        public GString GinLokErr { get; set; } = new GString { SourceColumn = "o_lok_err" };

        protected void SpPrepare(string owner, string package, string name)
        {
            procedure = owner + "." + (string.IsNullOrEmpty(package) ? "" : package + "_") + name;
        }

        protected void SpDefineInParams(IGDbType[] parameters) { inParams = parameters; }

        protected void SpDefineOutParams(IGDbType[] parameters) { outParams = parameters; }

        protected void SpExecute()
        {
            List<object> args = new List<object>(inParams);
            string named = string.Join(", ", inParams.Select((p, i) => p.SourceColumn + " => @p" + i));
            using (NpgsqlCommand command = database.Command("SELECT * FROM " + procedure + "(" + named + ")", args))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                if (!reader.Read())
                    return;
                foreach (IGDbType output in outParams)
                    output.DbValue = reader[output.SourceColumn];
            }
        }

        /// <summary>Throws when the procedure reports an error code other than 0.</summary>
        protected void CheckSpResult()
        {
            if (!GinErrCode.IsNull && (int)GinErrCode.DbValue != 0)
                throw new GException((int)GinErrCode.DbValue, 0, null, procedure, GinTxtErr.ToString(), GinLokErr.ToString());
        }
    }
}

namespace Telvovio.Support.Query
{
    using Telvovio.Support.Database;

    /// <summary>SQL on a GDatabase: each ? placeholder takes the next value, in order.</summary>
    public class GSqlQuery
    {
        private readonly GDatabase database;

        public GSqlQuery(GDatabase database) { this.database = database; }

        private NpgsqlCommand Command(string sql, IEnumerable<object> args)
        {
            int index = 0;
            string numbered = string.Concat(sql.Select(c => c == '?' ? "@p" + index++ : c.ToString()));
            return database.Command(numbered, args);
        }

        /// <summary>The first column of the first row, or null when there is no row.</summary>
        public object SelectValue(string sql, params object[] args)
        {
            using (NpgsqlCommand command = Command(sql, args))
            {
                object value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        public byte[] SelectBlob(string sql, params object[] args) { return (byte[])SelectValue(sql, args); }

        /// <summary>The blob takes the first placeholder, the values the ones after it.</summary>
        public void UpdateBlob(string sql, Stream blob, params object[] args)
        {
            MemoryStream bytes = new MemoryStream();
            blob.CopyTo(bytes);
            using (NpgsqlCommand command = Command(sql, new object[] { bytes.ToArray() }.Concat(args)))
                command.ExecuteNonQuery();
        }

        internal List<T> Select<T>(string sql, IEnumerable<object> args) where T : new()
        {
            List<T> rows = new List<T>();
            using (NpgsqlCommand command = database.Command(sql, args))
            using (NpgsqlDataReader reader = command.ExecuteReader())
                while (reader.Read())
                    rows.Add(GDatabase.Read<T>(reader));
            return rows;
        }

        /// <summary>The rows of the DTO's table that meet every condition.</summary>
        public List<T> DbSelect<T>(GWhereBuilder where) where T : new()
        {
            List<object> args = new List<object>();
            string sql = "SELECT * FROM " + Table<T>().Table;
            if (where.Conditions.Count > 0)
                sql += " WHERE " + string.Join(" AND ", where.Conditions.Select(c => c.ToSql(args)));
            return Select<T>(sql, args);
        }

        /// <summary>
        /// Writes the DTO's values to the row of its key: the given columns, or all but the excluded
        /// ones. No row of that key raises the given error code.
        /// </summary>
        public void DbUpdate<T>(int errorCode, T dto, string[] columns, string[] excludedColumns)
        {
            GDbTableAttribute table = Table<T>();
            PropertyInfo[] properties = GDtoAccessor.Get(typeof(T)).Where(p => typeof(IGDbType).IsAssignableFrom(p.PropertyType) && p.Name != table.Key
                && (columns == null || columns.Contains(p.Name)) && (excludedColumns == null || !excludedColumns.Contains(p.Name))).ToArray();
            List<object> args = properties.Select(p => p.GetValue(dto) ?? Activator.CreateInstance(p.PropertyType)).ToList();
            args.Add(typeof(T).GetProperty(table.Key).GetValue(dto));
            string set = string.Join(", ", properties.Select((p, i) => p.Name + " = @p" + i));
            string sql = "UPDATE " + table.Table + " SET " + set + " WHERE " + table.Key + " = @p" + properties.Length;
            using (NpgsqlCommand command = database.Command(sql, args))
                if (command.ExecuteNonQuery() == 0)
                    throw new GException(errorCode, 0, null, table.Table);
        }

        private static GDbTableAttribute Table<T>()
        {
            return (GDbTableAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(GDbTableAttribute));
        }
    }
}
