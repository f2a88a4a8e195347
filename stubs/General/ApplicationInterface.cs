// Stand-in for the application-server framework (Telvovio.General.ApplicationInterface): the request
// and response envelopes of the services and the configuration contract.
namespace Telvovio.General.ApplicationInterface
{
    public class GServiceActionRequest<T>
    {
        public GServiceActionRequest(T data) { Data = data; }
        public T Data { get; private set; }
    }

    public class GServiceReadRequest<T>
    {
        public GServiceReadRequest(T data) { Data = data; }
        public T Data { get; private set; }
    }

    public class GOperationResult<T>
    {
        public GOperationResult(T data) { Data = data; }
        public T Data { get; private set; }
    }

    public static class GOperationResult
    {
        public static GOperationResult<T> Success<T>(T data) { return new GOperationResult<T>(data); }
    }

    public class GServiceActionResponse<T>
    {
        public GServiceActionResponse(T data) { Result = new GOperationResult<T>(data); }
        public GOperationResult<T> Result { get; private set; }

        public static implicit operator GServiceActionResponse<T>(GOperationResult<T> result) { return new GServiceActionResponse<T>(result.Data); }
    }

    public class GServiceReadResponse<T>
    {
        public GServiceReadResponse(T data) { Data = data; }
        public T Data { get; private set; }

        public static implicit operator GServiceReadResponse<T>(T data) { return new GServiceReadResponse<T>(data); }
    }

    public interface IGConfiguration
    {
        /// <summary>A parameter of the program's settings file, or the default when it is not set.</summary>
        T GetParameter<T>(string name, T defaultValue);

        /// <summary>A parameter of the database's parameter table, or the default when it is not set.</summary>
        T GetDatabaseParameter<T>(string name, T defaultValue);

        string GetDatabaseParameter(string name);
    }
}
