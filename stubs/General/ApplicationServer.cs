// Stand-in for the application-server framework (Telvovio.General.ApplicationServer): the server
// context read from the program's settings file, the base of the application logic classes with its
// database transaction, the SELECT builder, the service catalog and the web-service proxy.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Telvovio.General.ApplicationInterface;
using Telvovio.Support.Database;
using Telvovio.Support.Query;

namespace Telvovio.General.ApplicationServer
{
    public class GSessionInfo
    {
        public GString IxsSu { get; set; }
        public GInt32 LogPorCislo { get; set; }
    }

    /// <summary>
    /// The running program's context, read from its settings file when it is created: the file that
    /// the environment variable TELVOVIO_SETTINGS names, else telvovio.settings.json beside the program.
    /// </summary>
    public class GServerContext : IGConfiguration
    {
        private readonly JObject settings;

        public GServerContext()
        {
            string path = Environment.GetEnvironmentVariable("TELVOVIO_SETTINGS");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "telvovio.settings.json");
            settings = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
            Log = new GFileLogger((string)settings["LogFile"]);
        }

        public string ConnectionString
        {
            get
            {
                string connection = (string)settings["ConnectionString"];
                if (string.IsNullOrEmpty(connection))
                    throw new GException(0, 0, null, "the settings file names no ConnectionString");
                return connection;
            }
        }

        public IGLogger Log { get; private set; }

        public GSessionInfo GetSessionInfo()
        {
            JToken session = settings["Session"] ?? new JObject();
            return new GSessionInfo { IxsSu = (string)session["IxsSu"], LogPorCislo = new GInt32 { DbValue = (int?)session["LogPorCislo"] } };
        }

        public IGConfiguration GetConfiguration() { return this; }

        public T GetParameter<T>(string name, T defaultValue)
        {
            return ConvertParameter((string)settings["Parameters"]?[name], defaultValue);
        }

        public T GetDatabaseParameter<T>(string name, T defaultValue)
        {
            using (GDatabase db = new GDatabase(ConnectionString))
                return ConvertParameter((string)db.SQL.SelectValue("select value from stub.parameters where name = ?", name), defaultValue);
        }

        public string GetDatabaseParameter(string name) { return GetDatabaseParameter(name, (string)null); }

        private static T ConvertParameter<T>(string value, T defaultValue)
        {
            if (value == null)
                return defaultValue;
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Base of the application logic. Database is a connection in a transaction, opened on first use;
    /// Commit and Rollback end the transaction, CondDbDisconnect closes what this object opened.
    /// </summary>
    public class GAppLogic
    {
        private GServerContext serverContext;
        private GDatabase database;

        public GServerContext ServerContext { get { return serverContext ?? (serverContext = new GServerContext()); } }
        public IGLogger Log { get { return ServerContext.Log; } }
        public GDatabase Database { get { return database ?? (database = new GDatabase(ServerContext.ConnectionString)); } }
        public GSqlQuery Sql { get { return Database.SQL; } }

        public void ReinitServerContext() { serverContext = new GServerContext(); }

        public void Commit() { database?.Commit(); }

        public void Rollback() { database?.Rollback(); }

        public void CondDbDisconnect()
        {
            database?.Dispose();
            database = null;
        }

        public Exception GetUnexpectedException(Exception ex) { return new GException(0, 0, ex); }
    }

    public enum OperatorEnum { eq, like, EQUAL = eq }

    public class GWhere
    {
        public GWhere(string column, OperatorEnum op, IGDbType value)
        {
            Column = column;
            Operator = op;
            Value = value;
        }

        public string Column { get; private set; }
        public OperatorEnum Operator { get; private set; }
        public IGDbType Value { get; private set; }

        internal string ToSql(List<object> args)
        {
            args.Add(Value);
            return Column + (Operator == OperatorEnum.like ? " LIKE " : " = ") + "@p" + (args.Count - 1);
        }
    }

    public class GWhereBuilder
    {
        internal readonly List<GWhere> Conditions = new List<GWhere>();

        public GWhereBuilder Add(string column, OperatorEnum op, IGDbType value)
        {
            Conditions.Add(new GWhere(column, op, value));
            return this;
        }
    }

    /// <summary>
    /// Builds one SELECT with its values as parameters. The arguments after the first ones of Add,
    /// From, AddSubselect and Join are not used by this module's calls and are not read.
    /// </summary>
    public class GSelectBuilder<T>
    {
        private readonly List<string> columns = new List<string>();
        private readonly List<string> tables = new List<string>();
        private readonly List<GWhere> conditions = new List<GWhere>();

        public GSelectBuilder<T> Add(string column, string alias, string[] aliasParts, bool distinct, string function)
        {
            columns.Add(alias == null ? column : column + " AS " + alias);
            return this;
        }

        public GSelectBuilder<T> From(string table, string alias, string[] hints)
        {
            tables.Add("FROM " + table);
            return this;
        }

        public GSelectBuilder<T> AddSubselect(string column, string table, string condition, string alias, string[] hints, bool distinct)
        {
            columns.Add("(SELECT " + column + " FROM " + table + " WHERE " + condition + ") AS " + column);
            return this;
        }

        public GSelectBuilder<T> Join(string table, string condition, string alias, string[] hints, IGDbType[] values)
        {
            tables.Add("JOIN " + table + " ON " + condition);
            return this;
        }

        public GSelectBuilder<T> Where(GWhere where)
        {
            conditions.Add(where);
            return this;
        }

        public List<TResult> Execute<TResult>(GDatabase database) where TResult : new()
        {
            List<object> args = new List<object>();
            string sql = "SELECT " + string.Join(", ", columns) + " " + string.Join(" ", tables);
            if (conditions.Count > 0)
                sql += " WHERE " + string.Join(" AND ", conditions.Select(c => c.ToSql(args)));
            return database.SQL.Select<TResult>(sql, args);
        }
    }

    /// <summary>Finds the implementation of a framework service.</summary>
    public static class GServiceCatalog
    {
        private static readonly Dictionary<Type, Func<object>> services = new Dictionary<Type, Func<object>>
        {
            { typeof(IGSecuredVault), () => new SecurityService.GSecuredVault() },
        };

        public static T Mediate<T>() { return (T)services[typeof(T)](); }
    }

    public class GWebServiceServerLogic : GAppLogic
    {
        /// <summary>
        /// The proxy from database parameters: the type, the server as host and port joined by the
        /// separator, the login, and the password kept in the secured vault. Null when no server is set.
        /// </summary>
        public IWebProxy GetWsProxy(string typeParameter, string serverParameter, string loginParameter, string passwordParameter, char separator)
        {
            IGConfiguration configuration = ServerContext.GetConfiguration();
            IPasswordSecret password = GServiceCatalog.Mediate<IGSecuredVault>().GetPasswordSecret(passwordParameter);
            return GetWsProxy(configuration.GetDatabaseParameter(typeParameter, (int)GProxyType.None), configuration.GetDatabaseParameter(serverParameter),
                configuration.GetDatabaseParameter(loginParameter), password.Exists ? password.Secret : null, separator);
        }

        /// <summary>The proxy from the given values: a URL, or host and port joined by the separator. Null without an address.</summary>
        public IWebProxy GetWsProxy(int proxyType, string address, string login, string password, char separator)
        {
            if (string.IsNullOrEmpty(address))
                return null;
            if (!address.Contains("://"))
            {
                int split = address.LastIndexOf(separator);
                address = "http://" + (split < 0 ? address : address.Substring(0, split) + ":" + address.Substring(split + 1));
            }
            WebProxy proxy = new WebProxy(address);
            if (!string.IsNullOrEmpty(login) && (proxyType == (int)GProxyType.Basic || proxyType == (int)GProxyType.Ntlm))
                proxy.Credentials = new NetworkCredential(login, password);
            return proxy;
        }
    }
}

namespace Telvovio.General.SecurityService
{
    /// <summary>The secured vault: secrets kept in the stand-in's table stub.secrets.</summary>
    public class GSecuredVault : IGSecuredVault
    {
        private class PasswordSecret : IPasswordSecret
        {
            public bool Exists { get; set; }
            public string Secret { get; set; }
        }

        public IPasswordSecret GetPasswordSecret(string name)
        {
            using (GDatabase db = new GDatabase(new ApplicationServer.GServerContext().ConnectionString))
            {
                string secret = (string)db.SQL.SelectValue("select secret from stub.secrets where name = ?", name);
                return new PasswordSecret { Exists = secret != null, Secret = secret };
            }
        }
    }
}

namespace Telvovio.General.ApplicationServerRest
{
    /// <summary>The REST hosting part of the application server. The module imports its namespace and calls nothing in it.</summary>
    public static class GRestHost { }
}

namespace Telvovio.General.GeneratedBy
{
    /// <summary>Marks classes whose transaction wrappers the application-server generator wrote.</summary>
    public interface GALServerGenerator482 { }

    /// <summary>Marks stored-procedure wrappers that the procedure generator wrote.</summary>
    public interface GSPGenerator470 { }
}
