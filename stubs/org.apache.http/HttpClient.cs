// Stands in for Apache HttpClient 4 with httpmime (org.apache.http.*): the calls of Dp3HttpClient, over System.Net.Http.
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;

namespace org.apache.http
{
    public interface HttpEntity { void consumeContent(); java.io.InputStream getContent(); long getContentLength(); bool isChunked(); }

    public interface HttpResponse { HttpEntity getEntity(); StatusLine getStatusLine(); }

    public class StatusLine : java.lang.Object
    {
        readonly string version, reason;
        readonly int code;
        internal StatusLine(string version, int code, string reason) { this.version = version; this.code = code; this.reason = reason; }
        public int getStatusCode() => code;
        public override string toString() => version + " " + code + " " + reason;
        public override string ToString() => toString();
    }

    public class RequestLine : java.lang.Object
    {
        readonly string line;
        internal RequestLine(string line) { this.line = line; }
        public override string toString() => line;
        public override string ToString() => line;
    }

    // A java InputStream over a .NET stream: -1 at the end.
    sealed class StreamInput : java.io.InputStream
    {
        internal StreamInput(Stream s) { st = s; }
    }

    sealed class BasicEntity : HttpEntity
    {
        readonly Stream content;
        readonly long length;
        readonly bool chunked;
        internal BasicEntity(byte[] body, long length, bool chunked) { content = new MemoryStream(body); this.length = length; this.chunked = chunked; }
        public java.io.InputStream getContent() => new StreamInput(content);
        public long getContentLength() => length;
        public bool isChunked() => chunked;
        public void consumeContent() => content.Dispose();
    }

    sealed class BasicResponse : HttpResponse
    {
        readonly HttpEntity entity;
        readonly StatusLine status;
        internal BasicResponse(StatusLine status, HttpEntity entity) { this.status = status; this.entity = entity; }
        public HttpEntity getEntity() => entity;
        public StatusLine getStatusLine() => status;
    }
}

namespace org.apache.http.client
{
    public class ClientProtocolException : java.io.IOException
    {
        public ClientProtocolException(string m) : base(m) { }
    }
}

namespace org.apache.http.conn
{
    public interface ClientConnectionManager { void shutdown(); }
}

namespace org.apache.http.client.methods
{
    public abstract class HttpRequestBase : java.lang.Object
    {
        internal readonly string uri;
        internal readonly HttpMethod method;
        internal HttpEntity entity;
        protected HttpRequestBase(HttpMethod method, string uri) { this.method = method; this.uri = uri; }
        public RequestLine getRequestLine() => new RequestLine(method.Method + " " + uri + " HTTP/1.1");
        /// <summary>
        /// HttpClient returns a java.net.URI here, but this stub gives a RequestLine holding the
        /// bare URI text instead.
        /// </summary>
        public java.lang.Object getURI() => new RequestLine(uri); // its toString() is the URI
    }

    public class HttpGet : HttpRequestBase { public HttpGet(string uri) : base(HttpMethod.Get, uri) { } }

    public class HttpHead : HttpRequestBase { public HttpHead(string uri) : base(HttpMethod.Head, uri) { } }

    public class HttpPost : HttpRequestBase
    {
        public HttpPost(string uri) : base(HttpMethod.Post, uri) { }
        public void setEntity(HttpEntity e) { entity = e; }
    }
}

namespace org.apache.http.impl.client
{
    using org.apache.http.client.methods;

    public class DefaultHttpClient : java.lang.Object, conn.ClientConnectionManager
    {
        HttpClient client;

        // Sends the request and reads the whole answer; any status is an answer, a failed exchange an IOException.
        public HttpResponse execute(HttpRequestBase req)
        {
            if (client == null)
                client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = !(req is HttpPost) });
            try
            {
                var msg = new HttpRequestMessage(req.method, req.uri);
                if (req.entity != null)
                {
                    var body = new MemoryStream();
                    var input = req.entity.getContent();
                    var buf = new byte[8192];
                    for (int n; (n = input.read(buf, 0, buf.Length)) > 0;) body.Write(buf, 0, n);
                    input.close();
                    msg.Content = new ByteArrayContent(body.ToArray());
                    if (req.entity is org.apache.http.entity.mime.MultipartEntity m)
                        msg.Content.Headers.TryAddWithoutValidation("Content-Type", m.contentType);
                }
                var res = client.SendAsync(msg).GetAwaiter().GetResult();
                var status = new StatusLine("HTTP/" + res.Version.ToString(2), (int)res.StatusCode, res.ReasonPhrase);
                HttpEntity ent = null;
                int code = (int)res.StatusCode;
                // The whole response body is read into memory before execute returns, whereas
                // HttpClient hands back an entity that still streams from the open connection
                // until it is read or consumed.
                if (req.method != HttpMethod.Head && code != 204 && code != 304 && res.Content != null)
                    ent = new BasicEntity(res.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult(),
                        res.Content.Headers.ContentLength ?? -1, res.Headers.TransferEncodingChunked == true);
                return new BasicResponse(status, ent);
            }
            catch (java.io.IOException) { throw; }
            catch (System.Exception e)
            {
                for (var x = e; x != null; x = x.InnerException)
                    if (x is WebException w && w.Status == WebExceptionStatus.ServerProtocolViolation)
                        throw new org.apache.http.client.ClientProtocolException(w.Message);
                throw new java.io.IOException((e.InnerException ?? e).Message);
            }
        }

        public conn.ClientConnectionManager getConnectionManager() => this;

        public void shutdown() { client?.Dispose(); client = null; }
    }
}

namespace org.apache.http.entity.mime.content
{
    public interface ContentBody { }

    public class StringBody : java.lang.Object, ContentBody
    {
        internal readonly string text;
        public StringBody(string s) { text = s; }
    }

    public class FileBody : java.lang.Object, ContentBody
    {
        internal readonly java.io.File file;
        public FileBody(java.io.File f) { file = f; }
    }
}

namespace org.apache.http.entity.mime
{
    using org.apache.http.entity.mime.content;

    // multipart/form-data; a string part is US-ASCII text, a file part sends its file name and bytes.
    public class MultipartEntity : java.lang.Object, HttpEntity
    {
        readonly System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, ContentBody>> parts =
            new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, ContentBody>>();
        readonly string boundary = "----" + System.Guid.NewGuid().ToString("N");
        internal string contentType => "multipart/form-data; boundary=" + boundary;

        public void addPart(string name, ContentBody b) => parts.Add(new System.Collections.Generic.KeyValuePair<string, ContentBody>(name, b));

        byte[] body()
        {
            var ms = new MemoryStream();
            void put(string s) { var b = Encoding.ASCII.GetBytes(s); ms.Write(b, 0, b.Length); }
            foreach (var p in parts)
            {
                put("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + p.Key + "\"");
                if (p.Value is FileBody f)
                {
                    byte[] data;
                    try { data = File.ReadAllBytes(f.file.getAbsolutePath()); }
                    catch (System.Exception e) { throw new java.io.IOException(e.Message); }
                    put("; filename=\"" + f.file.getName() + "\"\r\nContent-Type: application/octet-stream\r\nContent-Transfer-Encoding: binary\r\n\r\n");
                    ms.Write(data, 0, data.Length);
                }
                else
                    put("\r\nContent-Type: text/plain; charset=US-ASCII\r\nContent-Transfer-Encoding: 8bit\r\n\r\n" + ((StringBody)p.Value).text);
                put("\r\n");
            }
            put("--" + boundary + "--\r\n");
            return ms.ToArray();
        }

        public java.io.InputStream getContent() => new StreamInput(new MemoryStream(body()));
        public long getContentLength() => body().LongLength;
        public bool isChunked() => false;
        public void consumeContent() { }
    }
}
