// Stand-in for UnityEngine.WWW and WWWForm (Unity is not on this machine): a small working replacement that makes the real HTTP request with System.Net.Http (a POST of the form's fields when a form is given); yielded from a coroutine, it waits until the answer is in.
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public partial class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }
    }

    public partial class WWW : CustomYieldInstruction
    {
        readonly Task<HttpAnswer> request;
        Texture2D loadedTexture;

        public WWW(string url)
        {
            request = HttpAnswer.send(HttpMethod.Get, url, null);
        }

        public WWW(string url, WWWForm form)
        {
            request = HttpAnswer.send(HttpMethod.Post, url, form.fields);
        }

        HttpAnswer answer
        {
            get { return request.IsCompleted ? request.Result : null; }
        }

        public bool isDone
        {
            get { return HttpAnswer.finished(request); }
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public string error
        {
            get { return answer == null ? null : answer.error; }
        }

        public string text
        {
            get { return answer == null ? "" : Encoding.UTF8.GetString(answer.body); }
        }

        public Texture2D texture
        {
            get
            {
                if (loadedTexture == null && answer != null)
                {
                    var t = new Texture2D(2, 2);
                    if (t.LoadImage(answer.body))
                    {
                        loadedTexture = t;
                    }
                }
                return loadedTexture;
            }
        }
    }
}
