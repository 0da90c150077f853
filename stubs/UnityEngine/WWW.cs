// Stand-in for Unity's engine: WWW and WWWForm, real HTTP through HttpClient (a WWW is a coroutine
// yield that resumes once the answer is in).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task task;
        byte[] body = new byte[0];
        string failure;
        bool sent;
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null) request.Content = new ByteArrayContent(postData);
            if (headers != null)
                foreach (var h in headers)
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value)) request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            task = Send(request);
        }

        async Task Send(HttpRequestMessage request)
        {
            try
            {
                using (HttpResponseMessage r = await client.SendAsync(request).ConfigureAwait(false))
                {
                    sent = true;
                    foreach (var h in r.Headers.Concat(r.Content.Headers)) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    responseHeaders["STATUS"] = "HTTP/" + r.Version + " " + (int)r.StatusCode + " " + r.ReasonPhrase;
                    body = await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!r.IsSuccessStatusCode) failure = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
            }
            catch (Exception e) { failure = e.GetBaseException().Message; }
        }

        public bool isDone { get { return task.IsCompleted; } }
        public string error { get { return isDone ? failure : null; } }
        public byte[] bytes { get { return isDone ? body : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public int size { get { return bytes.Length; } }
        public int bytesDownloaded { get { return bytes.Length; } }
        /// <summary>
        /// This is only 0 until the response arrives and 1 after it, with no steps between. Unity
        /// reports the fraction of the request body that has been sent.
        /// </summary>
        public float uploadProgress { get { return sent || isDone ? 1f : 0f; } }
        /// <summary>
        /// This does nothing here: the request keeps running to its end, whereas Unity's Dispose
        /// aborts a WWW that is still in progress.
        /// </summary>
        public void Dispose() { }
    }

    // Fields are sent url-encoded; with binary data the form is multipart.
    public sealed class WWWForm
    {
        readonly List<(string name, byte[] value, string file, string mime)> fields = new List<(string, byte[], string, string)>();
        readonly string boundary = "----form" + Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value) { fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null)); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType = "application/octet-stream")
        {
            fields.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType));
        }

        bool Multipart { get { return fields.Any(f => f.file != null); } }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string> { { "Content-Type", Multipart ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded" } };
            }
        }

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                if (!Multipart)
                {
                    string s = string.Join("&", fields.Select(f => Uri.EscapeDataString(f.name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(f.value))));
                    return Encoding.UTF8.GetBytes(s);
                }
                foreach (var f in fields)
                {
                    string head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"" +
                        (f.file != null ? "; filename=\"" + f.file + "\"\r\nContent-Type: " + f.mime : "") + "\r\n\r\n";
                    ms.Write(Encoding.UTF8.GetBytes(head));
                    ms.Write(f.value);
                    ms.Write(Encoding.UTF8.GetBytes("\r\n"));
                }
                ms.Write(Encoding.UTF8.GetBytes("--" + boundary + "--\r\n"));
                return ms.ToArray();
            }
        }
    }
}
