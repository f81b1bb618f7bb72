// Stand-in for the Facebook SDK (a sign-in and sharing service, not to be had here). Sign-in answers
// with the access token named by the environment variable FB_ACCESS_TOKEN, or with no token when it
// is not set; a share is not cancelled; API calls and invites answer with a raw result text.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { POST }

    public interface IResult
    {
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IShareResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IAppInviteResult : IResult { }

    public class AccessToken
    {
        public string TokenString { get; }
        public AccessToken(string tokenString) { TokenString = tokenString; }
    }

    internal class Result : ILoginResult, IShareResult, IGraphResult, IAppInviteResult
    {
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() { }

        /// <summary>
        /// No dialog is shown and the callback runs before this method returns, with an empty token
        /// counted as cancelled, whereas the SDK answers later, after the user acts.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            string token = Environment.GetEnvironmentVariable("FB_ACCESS_TOKEN");
            var result = new Result { Cancelled = string.IsNullOrEmpty(token), RawResult = "{}" };
            if (!result.Cancelled) result.AccessToken = new AccessToken(token);
            callback?.Invoke(result);
        }

        public static void LogOut() { }

        public static void ShareLink(Uri contentURL, string contentTitle, string contentDescription, Uri photoURL, FacebookDelegate<IShareResult> callback)
        {
            callback?.Invoke(new Result { RawResult = "{\"postId\":\"" + contentURL + "\"}" });
        }

        /// <summary>
        /// No Graph request is made. Every call gets a success text echoing the query, and the
        /// method and form data are ignored.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData)
        {
            callback?.Invoke(new Result { RawResult = "{\"success\":true,\"query\":\"" + query + "\"}" });
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl, FacebookDelegate<IAppInviteResult> callback)
            {
                callback?.Invoke(new Result { RawResult = "{\"didComplete\":true}" });
            }
        }
    }
}
