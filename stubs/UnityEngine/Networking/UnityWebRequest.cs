// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity is not on this machine): a small working replacement that makes the real HTTP request with System.Net.Http; the operation SendWebRequest returns can be yielded from a coroutine until the answer is in.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest : IDisposable
    {
        readonly string url;
        Task<HttpAnswer> request;

        UnityWebRequest(string url)
        {
            this.url = url;
            downloadHandler = new DownloadHandler(this);
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri);
        }

        public DownloadHandler downloadHandler { get; }

        public bool isNetworkError
        {
            get { return answer != null && answer.statusCode == 0; }
        }

        public bool isHttpError
        {
            get { return answer != null && answer.statusCode >= 400; }
        }

        internal HttpAnswer answer
        {
            get { return request != null && request.IsCompleted ? request.Result : null; }
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (request == null)
            {
                request = HttpAnswer.send(HttpMethod.Get, url, null);
            }
            return new UnityWebRequestAsyncOperation(request);
        }

        /// <summary>
        /// Empty body: nothing is released or aborted, unlike Unity, whose Dispose frees the
        /// request's native resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public partial class DownloadHandler
    {
        readonly UnityWebRequest owner;

        internal DownloadHandler(UnityWebRequest owner)
        {
            this.owner = owner;
        }

        public string text
        {
            get { return owner.answer == null ? null : Encoding.UTF8.GetString(owner.answer.body); }
        }
    }

    public partial class UnityWebRequestAsyncOperation : CustomYieldInstruction
    {
        readonly Task request;

        internal UnityWebRequestAsyncOperation(Task request)
        {
            this.request = request;
        }

        public override bool keepWaiting
        {
            // Each check can block the calling thread for up to 10 ms while it waits on the task,
            // which Unity's check never does.
            get { return !HttpAnswer.finished(request); }
        }
    }

    sealed class HttpAnswer
    {
        /// <summary>
        /// Requests give up after 60 seconds, while a UnityWebRequest has no timeout by default
        /// (timeout 0).
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        static readonly TimeSpan pollWait = TimeSpan.FromMilliseconds(10);

        public int statusCode;
        public string reason;
        public byte[] body = new byte[0];
        public string error;

        public static bool finished(Task request)
        {
            return request.IsCompleted || request.Wait(pollWait);
        }

        public static async Task<HttpAnswer> send(HttpMethod method, string url, IEnumerable<KeyValuePair<string, string>> form)
        {
            var answer = new HttpAnswer();
            try
            {
                using (var message = new HttpRequestMessage(method, url))
                {
                    if (form != null)
                    {
                        message.Content = new FormUrlEncodedContent(form);
                    }
                    using (HttpResponseMessage response = await client.SendAsync(message).ConfigureAwait(false))
                    {
                        answer.statusCode = (int)response.StatusCode;
                        answer.reason = response.ReasonPhrase;
                        answer.body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        if (answer.statusCode >= 400)
                        {
                            answer.error = answer.statusCode + " " + answer.reason;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                answer.statusCode = 0;
                answer.error = e.GetBaseException().Message;
            }
            return answer;
        }
    }
}
