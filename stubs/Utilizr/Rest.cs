// Stands in for the maker's utility library: a JSON REST client over HttpWebRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utilizr.Async;
using Utilizr.Logging;

namespace Utilizr.Rest
{
    public enum RequestMethod
    {
        GET,
        POST,
        PUT,
        DELETE,
    }

    public class JsonRestSerializer
    {
        public string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    /// <summary>An error status from the service: the HTTP status code and the service's message.</summary>
    public class RestRequestException : Exception
    {
        public RestRequestException(int statusCode, string statusMessage)
            : base(statusMessage)
        {
            StatusCode = statusCode;
            StatusMessage = statusMessage;
        }

        public int StatusCode { get; private set; }
        public string StatusMessage { get; private set; }
    }

    public class AuthenticationErrorEventArgs : EventArgs
    {
        public AuthenticationErrorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    public abstract class PostRequestHook
    {
        internal abstract void Invoke(object request, object response);
    }

    // Runs after every successful request of type TRequest.
    public class PostRequestHook<TRequest, TResponse> : PostRequestHook
    {
        private readonly Action<TRequest, TResponse> _hook;

        public PostRequestHook(Action<TRequest, TResponse> hook)
        {
            _hook = hook;
        }

        internal override void Invoke(object request, object response)
        {
            if (request is TRequest && response is TResponse)
                _hook((TRequest)request, (TResponse)response);
        }
    }

    public abstract class AbstractRequest<T>
    {
        private T _response;

        [JsonIgnore]
        public abstract string Endpoint { get; }

        [JsonIgnore]
        public abstract RequestMethod Method { get; }

        [JsonIgnore]
        public RestClient RestClient { get; internal set; }

        protected virtual void PostProcessing(T response)
        {
        }

        protected virtual object GetObjectForRequestLogging()
        {
            return this;
        }

        protected virtual T GetObjectForResponseLogging(T response)
        {
            return response;
        }

        internal void RunPostProcessing(T response)
        {
            PostProcessing(response);
        }

        internal object RequestForLogging()
        {
            return GetObjectForRequestLogging();
        }

        internal T ResponseForLogging(T response)
        {
            return GetObjectForResponseLogging(response);
        }

        public IAsyncResult Execute(RestClient client)
        {
            return AsyncHelper.BeginExecute(() => _response = client.ExecuteRequest(this));
        }

        public T EndExecute(IAsyncResult result)
        {
            AsyncHelper.EndExecute(result);
            return _response;
        }
    }

    public abstract class RestClient
    {
        private readonly JsonRestSerializer _serializer;
        private readonly List<PostRequestHook> _hooks = new List<PostRequestHook>();

        protected RestClient(JsonRestSerializer serializer)
        {
            _serializer = serializer;
        }

        public virtual string ServiceUrl { get; set; }

        public event Action<object, Type> ResponseRecieved;
        public event EventHandler<AuthenticationErrorEventArgs> AuthenticationError;

        public virtual void AddRequestHeaders<TResponse>(HttpWebRequest request, string postData, AbstractRequest<TResponse> requestObj)
        {
        }

        public void AddCustomRequestCompleteHook(PostRequestHook hook)
        {
            lock (_hooks)
                _hooks.Add(hook);
        }

        // Failures are logged and kept for the callback's EndExecute; nothing is thrown on the pool thread.
        public IAsyncResult BeginExecuteRequest<TResponse>(AbstractRequest<TResponse> request, AsyncCallback callback = null)
        {
            return AsyncHelper.BeginExecute(() =>
            {
                try
                {
                    ExecuteRequest(request);
                }
                catch (Exception e)
                {
                    Log.Exception("REST", e, request.GetType().Name + " failed");
                    throw;
                }
            }, callback);
        }

        // Throws RestRequestException on an error status (after raising AuthenticationError on 401).
        public virtual TResponse ExecuteRequest<TResponse>(AbstractRequest<TResponse> request)
        {
            request.RestClient = this;
            string url = ServiceUrl + "/" + request.Endpoint;
            bool hasBody = request.Method == RequestMethod.POST || request.Method == RequestMethod.PUT;
            string postData = hasBody ? _serializer.Serialize(request) : string.Empty;

            var http = (HttpWebRequest)WebRequest.Create(url);
            http.Method = request.Method.ToString();
            http.Accept = "application/json";
            if (hasBody)
                http.ContentType = "application/json";
            AddRequestHeaders(http, postData, request);
            Log.Info("REST", "{0} {1} {2}", http.Method, url, _serializer.Serialize(request.RequestForLogging()));
            if (hasBody)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(postData);
                using (Stream stream = http.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }

            int status;
            string body;
            try
            {
                using (var response = (HttpWebResponse)http.GetResponse())
                {
                    status = (int)response.StatusCode;
                    body = ReadBody(response);
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                using (var response = (HttpWebResponse)e.Response)
                {
                    status = (int)response.StatusCode;
                    body = ReadBody(response);
                }
            }

            if (status < 200 || status > 299)
            {
                string message = ServiceMessage(body) ?? ((HttpStatusCode)status).ToString();
                Log.Error("REST", "{0} {1} failed with {2}: {3}", http.Method, url, status, message);
                if (status == 401)
                    Raise(() => AuthenticationError?.Invoke(this, new AuthenticationErrorEventArgs(message)));
                throw new RestRequestException(status, message);
            }

            TResponse result = _serializer.Deserialize<TResponse>(body);
            // The logging overrides mask fields in place, so they get their own copy.
            Log.Info("REST", "{0} response: {1}", request.GetType().Name, _serializer.Serialize(request.ResponseForLogging(_serializer.Deserialize<TResponse>(body))));
            request.RunPostProcessing(result);
            PostRequestHook[] hooks;
            lock (_hooks)
                hooks = _hooks.ToArray();
            foreach (PostRequestHook hook in hooks)
                Raise(() => hook.Invoke(request, result));
            Raise(() => ResponseRecieved?.Invoke(result, request.GetType()));
            return result;
        }

        private static void Raise(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception e)
            {
                Log.Exception("REST", e, "Request handler failed");
            }
        }

        private static string ReadBody(HttpWebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        // The service's message from its JSON envelope: meta.statusMessage, else messages[0].text.
        private static string ServiceMessage(string body)
        {
            try
            {
                JObject json = JObject.Parse(body);
                string message = (string)json.SelectToken("meta.statusMessage");
                return string.IsNullOrEmpty(message) ? (string)json.SelectToken("messages[0].text") : message;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }

    public static class SecureStringExtensions
    {
        public static System.Security.SecureString ToSecureString(this string value)
        {
            var secure = new System.Security.SecureString();
            foreach (char c in value ?? string.Empty)
                secure.AppendChar(c);
            secure.MakeReadOnly();
            return secure;
        }
    }
}
