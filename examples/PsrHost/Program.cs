// Does the application server's part for one call: PsrHost <Class> <Method> [arg ...] creates the
// named class of Telvovio.Psr.Server (or calls the static method), turns each arg into the method's
// parameter and prints the result as JSON (for a void method, its arguments as the call left them).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telvovio.General;
using Telvovio.General.ApplicationInterface;
using Telvovio.General.ApplicationServer;

public static class Program
{
    /// <summary>
    /// Registering GDbTypeConverter here makes every IGDbType value, such as GString, travel as its
    /// plain DbValue. The same settings parse the command-line arguments and print the result.
    /// </summary>
    private static readonly JsonSerializerSettings Json = new JsonSerializerSettings { Converters = { new GDbTypeConverter() } };

    public static int Main(string[] args)
    {
        // The exit codes are 2 for a usage error, 1 for any exception, and 0 for success.
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: PsrHost <Class> <Method> [arg ...]   (arg: JSON, or @file for a byte[] parameter)");
            return 2;
        }
        try
        {
            // The class is looked up in the assembly that holds GPsrZip, with the namespace prefix
            // added to the given name. Passing true makes an unknown name throw, so it ends in the
            // catch below with exit code 1.
            Type type = typeof(Telvovio.Psr.Server.GPsrZip).Assembly.GetType("Telvovio.Psr.Server." + args[0], true);
            int given = args.Length - 2;
            // Takes the first public method with the given name whose non-out parameters fit the
            // number of arguments. That means the required ones must be at most the count given,
            // and all of them at least that count. For example, M(GString a, bool newTransaction =
            // false) matches one or two arguments. When no method fits, First throws.
            MethodInfo method = type.GetMethods().First(m => m.Name == args[1]
                && Inputs(m).Count(p => !p.IsOptional) <= given && given <= Inputs(m).Length);
            ParameterInfo[] inputs = Inputs(method);
            // Fills every parameter in declared order. An out parameter gets null, the i-th
            // non-out parameter gets args[2 + i] when given, and otherwise it gets its default.
            // For example, M(x, out y, z = 5) called with one argument yields [Parse(args[2]),
            // null, 5].
            object[] values = method.GetParameters().Select(p => p.IsOut ? null
                : Array.IndexOf(inputs, p) < given ? Parse(args[2 + Array.IndexOf(inputs, p)], p.ParameterType) : p.DefaultValue).ToArray();
            // Each run creates a new instance with the parameterless constructor, while a static
            // method runs with a null target.
            object target = method.IsStatic ? null : Activator.CreateInstance(type);
            object result;
            try
            {
                // Invoke writes ref and out results back into values, which the output step below
                // relies on.
                result = method.Invoke(target, values);
            }
            finally
            {
                // The end of the request: the application server closes the service's database.
                (target as GAppLogic)?.CondDbDisconnect();
            }
            // For a void method, the whole updated values array is printed. A method with out
            // parameters is wrapped instead, as {"result": ..., "outputs": {"y": ...}}, which maps
            // each out parameter's name to its value.
            if (method.ReturnType == typeof(void))
                result = values;
            else if (method.GetParameters().Any(p => p.IsOut))
                result = new { result, outputs = method.GetParameters().Where(p => p.IsOut).ToDictionary(p => p.Name, p => values[p.Position]) };
            Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented, Json));
            return 0;
        }
        catch (Exception ex)
        {
            // Invoke wraps the method's own exception in a TargetInvocationException. It is
            // unwrapped first, then the exception and each inner exception print on one line
            // apiece.
            for (Exception e = ex is TargetInvocationException ? ex.InnerException : ex; e != null; e = e.InnerException)
                Console.Error.WriteLine(e.GetType().FullName + ": " + e.Message);
            return 1;
        }
    }

    /// <summary>
    /// These are the parameters that take a command-line argument. A ref parameter is not IsOut, so
    /// it counts here too.
    /// </summary>
    private static ParameterInfo[] Inputs(MethodInfo method)
    {
        return method.GetParameters().Where(p => !p.IsOut).ToArray();
    }

    /// <summary>
    /// A byte[] parameter whose argument starts with '@' reads that file. A
    /// GServiceActionRequest&lt;T&gt; or GServiceReadRequest&lt;T&gt; parameter parses the JSON as
    /// T and passes it to the request's constructor. Any other argument is parsed as JSON of the
    /// parameter's own type.
    /// </summary>
    private static object Parse(string arg, Type type)
    {
        if (type == typeof(byte[]) && arg.StartsWith("@"))
            return File.ReadAllBytes(arg.Substring(1));
        if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(GServiceActionRequest<>) || type.GetGenericTypeDefinition() == typeof(GServiceReadRequest<>)))
            return Activator.CreateInstance(type, JsonConvert.DeserializeObject(arg, type.GetGenericArguments()[0], Json));
        return JsonConvert.DeserializeObject(arg, type, Json);
    }

    /// <summary>Writes the framework's database values as their plain JSON values, and reads them back.</summary>
    private class GDbTypeConverter : JsonConverter
    {
        /// <summary>
        /// This matches every type that implements IGDbType, not only one class.
        /// </summary>
        public override bool CanConvert(Type objectType) { return typeof(IGDbType).IsAssignableFrom(objectType); }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, ((IGDbType)value).DbValue);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The target type needs a parameterless constructor. The token must be a JSON
            // primitive, because an object or array fails the cast to JValue, while JSON null
            // gives a DbValue of null.
            IGDbType value = (IGDbType)Activator.CreateInstance(objectType);
            value.DbValue = ((JValue)JToken.Load(reader)).Value;
            return value;
        }
    }
}
