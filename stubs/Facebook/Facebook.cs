// Stand-in for the Facebook SDK (Facebook.Unity; a sign-in service, not rebuilt here): no network.
// Init calls back at once; a login is granted and answered with a token; log-out ends it; an app
// request is answered with a request id; a graph call answers with an empty list of data.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IAppRequestResult : IResult { }

    class Result : ILoginResult, IGraphResult, IAppRequestResult
    {
        public Result(string raw) { RawResult = raw; }

        public string Error { get { return null; } }
        public bool Cancelled { get { return false; } }
        public string RawResult { get; private set; }
    }

    public static class FB
    {
        static int requests;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get; private set; }

        public static void Init(InitDelegate onInitComplete = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            IsLoggedIn = true;
            callback?.Invoke(new Result("{\"access_token\":\"stand-in\",\"permissions\":\"" + string.Join(",", permissions ?? new string[0]) + "\"}"));
        }

        public static void LogOut() { IsLoggedIn = false; }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            requests++;
            callback?.Invoke(new Result("{\"request\":\"" + requests + "\",\"message\":\"" + message + "\"}"));
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            callback?.Invoke(new Result("{\"data\":[]}"));
        }
    }
}
