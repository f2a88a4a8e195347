/*
 * Seeds and clears the test database over short-lived Npgsql connections, apart from the program's
 * own transactions. It also swaps the settings file the program reads for the span of a using
 * block. The disposables it returns undo their change when disposed.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Npgsql;
using Telvovio.General.ApplicationServer;

/// <summary>Test data on the test database, and test settings files.</summary>
internal static class Db
{
    public static void Reset()
    {
        foreach (string table in new[] { "vas.ginssts", "vas.ginsmbx", "vas.wflscer", "vas.ginspod", "vas.wflsfsk", "stub.parameters", "stub.secrets", "stub.ele_files", OpenData })
            Exec("delete from " + table);
    }

    /// <summary>
    /// The table name contains hyphens, so it is double-quoted as a PostgreSQL identifier.
    /// </summary>
    public const string OpenData = "opendata.\"e4de2c28-15a0-4f22-aa70-b27f65cb3f1b\"";

    public static object Exec(string sql, params object[] args)
    {
        // Each call opens its own connection with no transaction, so every statement commits at
        // once and the code under test sees it. Args bind to @p0, @p1 ... by position, and null
        // becomes SQL NULL.
        using (NpgsqlConnection connection = new NpgsqlConnection(new GServerContext().ConnectionString))
        {
            connection.Open();
            NpgsqlCommand command = new NpgsqlCommand(sql, connection);
            for (int i = 0; i < args.Length; i++)
                command.Parameters.AddWithValue("p" + i, args[i] ?? DBNull.Value);
            object value = command.ExecuteScalar();
            return value is DBNull ? null : value;
        }
    }

    public static void Parameter(string name, string value)
    {
        Exec("insert into stub.parameters (name, value) values (@p0, @p1)", name, value);
    }

    /// <summary>UPVS addresses of every service type.</summary>
    public static void Addresses()
    {
        foreach (string name in new[] { "stsur", "eksur", "ident", "eform", "g2gur" })
            Parameter("gin_upsr_" + name, "https://" + name + ".upvs.test/svc");
    }

    public static void Mailbox(string mailbox, string su, string thumbprint, short main = 0, short type = 50, short active = 100)
    {
        // The certificate key is CER plus the mailbox name's hash code in eight hex digits. It
        // links the wflscer row, which holds the thumbprint, to the ginsmbx row.
        string cer = "CER" + mailbox.GetHashCode().ToString("X8");
        Exec("insert into vas.wflscer (ixs_cer, otisk) values (@p0, @p1)", cer, thumbprint);
        Exec("insert into vas.ginsmbx values (@p0, @p1, @p2, @p3, @p4, @p5)", mailbox, su, cer, main, type, active);
    }

    /// <summary>Runs the program under a settings file whose configuration parameters are the given ones.</summary>
    public static IDisposable Settings(object parameters)
    {
        // TELVOVIO_SETTINGS must name a readable JSON file. The copy keeps everything except
        // Parameters, which is replaced as a whole.
        string original = Environment.GetEnvironmentVariable("TELVOVIO_SETTINGS");
        JObject settings = JObject.Parse(File.ReadAllText(original));
        settings["Parameters"] = JObject.FromObject(parameters);
        string path = Path.GetTempFileName();
        File.WriteAllText(path, settings.ToString());
        Environment.SetEnvironmentVariable("TELVOVIO_SETTINGS", path);
        // Disposing points the variable back at the original file and deletes the copy.
        return new Restore(() => { Environment.SetEnvironmentVariable("TELVOVIO_SETTINGS", original); File.Delete(path); });
    }

    /// <summary>Ends the request of a service object as the application server does: closes its database.</summary>
    public static IDisposable Ending(GAppLogic service)
    {
        return new Restore(service.CondDbDisconnect);
    }

    private class Restore : IDisposable
    {
        private readonly Action action;
        public Restore(Action action) { this.action = action; }
        public void Dispose() { action(); }
    }
}
