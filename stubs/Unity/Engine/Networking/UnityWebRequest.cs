// Stand-in for UnityEngine.Networking.UnityWebRequest and WWWForm: real HTTP over one shared HttpClient; the
// request runs off-thread and completes on the host loop thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        private UnityWebRequestAsyncOperation operation;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }

        public string method { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public long responseCode { get; private set; }

        public Result result { get; private set; } = Result.InProgress;

        public string error { get; private set; }

        public static UnityWebRequest Get(string url)
        {
            return new UnityWebRequest(url, "GET", new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Post(string url, WWWForm form)
        {
            UploadHandlerRaw upload = new UploadHandlerRaw(form.Encode()) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(url, "POST", new DownloadHandlerBuffer(), upload);
        }

        public void SetRequestHeader(string name, string value)
        {
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Calling this a second time sends the request again and replaces the operation, while
            // Unity throws an InvalidOperationException when a request is sent twice.
            operation = new UnityWebRequestAsyncOperation();
            HttpRequestMessage message;
            try
            {
                message = BuildMessage();
            }
            catch (Exception e)
            {
                UnityHost.Post(() => Complete(Result.ConnectionError, 0, null, e.Message));
                return operation;
            }
            Task.Run(() => Send(message));
            return operation;
        }

        private HttpRequestMessage BuildMessage()
        {
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url);
            if (uploadHandler != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType ?? "application/octet-stream");
            }
            foreach (KeyValuePair<string, string> header in headers)
            {
                if (message.Content != null && header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                {
                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                else
                {
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return message;
        }

        private async Task Send(HttpRequestMessage message)
        {
            try
            {
                using HttpResponseMessage response = await Client.SendAsync(message);
                byte[] body = await response.Content.ReadAsByteArrayAsync();
                int code = (int)response.StatusCode;
                if (code >= 400)
                {
                    string status = "HTTP/" + response.Version.ToString(2) + " " + code + " " + response.ReasonPhrase;
                    UnityHost.Post(() => Complete(Result.ProtocolError, code, body, status));
                }
                else
                {
                    UnityHost.Post(() => Complete(Result.Success, code, body, null));
                }
            }
            catch (Exception e)
            {
                UnityHost.Post(() => Complete(Result.ConnectionError, 0, null, e.InnerException?.Message ?? e.Message));
            }
            finally
            {
                message.Dispose();
            }
        }

        private void Complete(Result outcome, long code, byte[] body, string message)
        {
            result = outcome;
            responseCode = code;
            error = message;
            if (downloadHandler != null)
            {
                downloadHandler.data = body;
            }
            operation.Finish();
        }

        /// <summary>
        /// Empty in this stub, so the handlers and results stay readable after disposal; Unity's
        /// Dispose releases the request and, by default, its handlers.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }

        public string text
        {
            get { return data == null ? "" : Encoding.UTF8.GetString(data); }
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }

        internal string contentType { get; set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        internal byte[] Encode()
        {
            StringBuilder body = new StringBuilder();
            foreach (KeyValuePair<string, string> field in fields)
            {
                if (body.Length > 0)
                {
                    body.Append('&');
                }
                body.Append(Uri.EscapeDataString(field.Key)).Append('=').Append(Uri.EscapeDataString(field.Value));
            }
            return Encoding.ASCII.GetBytes(body.ToString());
        }
    }
}
