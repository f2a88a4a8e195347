// Stand-in for the application-server framework (Telvovio.General): exceptions with message codes,
// logging, temporary files, stream and DTO helpers, the secured-vault contract and proxy types.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Telvovio.General
{
    /// <summary>An application error carrying its message code and its log code.</summary>
    public class GException : Exception
    {
        public int Code { get; private set; }
        public int LogCode { get; private set; }

        public GException(int code, params object[] args) : this(code, 0, null, args) { }
        public GException(int code, Exception inner) : this(code, 0, inner) { }
        public GException(int code, int logCode) : this(code, logCode, null) { }
        public GException(int code, int logCode, Exception inner, params object[] args)
            : base(Describe(code, logCode, inner, args), inner)
        {
            Code = code;
            LogCode = logCode;
        }

        private static string Describe(int code, int logCode, Exception inner, object[] args)
        {
            string text = "GException " + code + (logCode != 0 ? " (" + logCode + ")" : "");
            if (args != null && args.Length > 0)
                text += ": " + string.Join(" | ", args.Select(a => Convert.ToString(a)));
            if (inner != null)
                text += " <- " + inner.Message;
            return text;
        }
    }

    public class GNonFatalException : GException
    {
        public GNonFatalException(int code, int logCode) : base(code, logCode) { }
        public GNonFatalException(int code, int logCode, object[] args) : base(code, logCode, null, args) { }
    }

    public class GArgumentNullException : GException
    {
        public GArgumentNullException(string argumentName) : base(0, 0, null, "argument is null: " + argumentName) { }
        public GArgumentNullException(int code) : base(code, 0) { }
        public GArgumentNullException(int code, int logCode, params object[] args) : base(code, logCode, null, args) { }
    }

    /// <summary>Names the error that a generated transaction wrapper raises for its method.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class GTransactionExceptionAttribute : Attribute
    {
        public GTransactionExceptionAttribute(int code, int logCode, Type exceptionType) { }
    }

    /// <summary>Marks the table and key column that a DTO is read from and written to.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class GDbTableAttribute : Attribute
    {
        public GDbTableAttribute(string table, string key)
        {
            Table = table;
            Key = key;
        }

        public string Table { get; private set; }
        public string Key { get; private set; }
    }

    public interface IGDto { }

    public enum GProxyType { None = 0, Anonymous = 1, Basic = 2, Ntlm = 3 }

    public class GLogString
    {
        public GLogString(string format) { Format = format; }
        public string Format { get; private set; }
        public static explicit operator GLogString(string format) { return new GLogString(format); }
    }

    public interface IGLogger
    {
        void Debug(string message);
        void Debug(GLogString format, params object[] args);
        void Write(string category, string message);
    }

    /// <summary>Appends log lines to a file; with no file the lines go nowhere.</summary>
    public class GFileLogger : IGLogger
    {
        private static readonly object sync = new object();
        private readonly string path;

        public GFileLogger(string path) { this.path = path; }

        public void Debug(string message) { Write("DEBUG", message); }
        public void Debug(GLogString format, params object[] args) { Write("DEBUG", string.Format(format.Format, args)); }

        public void Write(string category, string message)
        {
            if (string.IsNullOrEmpty(path))
                return;
            lock (sync)
                File.AppendAllText(path, DateTime.Now.ToString("s") + " " + category + " " + message + Environment.NewLine);
        }
    }

    public static class GLogManager
    {
        public static IGLogger CurrentClassLogger()
        {
            return new ApplicationServer.GServerContext().Log;
        }
    }

    public static class GTempFiles
    {
        /// <summary>The system temporary folder, ending with a separator.</summary>
        public static string GetTempDirectory() { return Path.GetTempPath(); }

        public static string CreateTempDirectory(string path) { return Directory.CreateDirectory(path).FullName; }
    }

    public static class GDtoAccessor
    {
        public static PropertyInfo[] Get(Type dtoType) { return dtoType.GetProperties(BindingFlags.Public | BindingFlags.Instance); }
    }

    public interface IExistable { bool Exists { get; } }

    public interface IPasswordSecret : IExistable { string Secret { get; } }

    public interface IGSecuredVault { IPasswordSecret GetPasswordSecret(string name); }
}
