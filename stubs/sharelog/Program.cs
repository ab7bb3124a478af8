// Stands in for the log-share web server at http://localhost/cgi-bin/sharelog/ (loopback only): answers HEAD, stores what up.cgi receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

static class Program
{
    const string Base = "/cgi-bin/sharelog/";
    static string dir;

    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: ShareLog <folder to store uploads in>");
            return 2;
        }
        dir = Path.GetFullPath(args[0]);
        Directory.CreateDirectory(dir);
        var listener = new HttpListener();
        listener.Prefixes.Add("http://localhost:80/");
        listener.Start();
        Console.WriteLine("sharelog: listening on http://localhost:80/, storing in " + dir);
        for (;;)
        {
            var ctx = listener.GetContext();
            try { Serve(ctx.Request, ctx.Response); }
            catch (Exception e) { Console.Error.WriteLine(e); ctx.Response.StatusCode = 500; }
            try { ctx.Response.Close(); } catch (Exception) { }
        }
    }

    static void Serve(HttpListenerRequest req, HttpListenerResponse res)
    {
        string path = req.Url.AbsolutePath;
        Console.WriteLine(req.HttpMethod + " " + path);
        if (!IPAddress.IsLoopback(req.RemoteEndPoint.Address)) { res.StatusCode = 403; return; }
        if (path == "/") { Answer(req, res, 200, "result=ok"); return; }
        string[] seg = path.StartsWith(Base) ? path.Substring(Base.Length).Split('/') : new string[0];
        // head/<userid>/<fid>: this user's log is held
        if (seg.Length == 3 && seg[0] == "head")
        {
            var fields = Fields(seg[2]);
            res.StatusCode = fields != null && fields.Contains("id=" + seg[1]) ? 200 : 404;
        }
        // 0/<yyyyww>/<name>.dp3x: its zip is held
        else if (seg.Length == 3 && seg[0] == "0" && seg[2].EndsWith(".dp3x"))
            res.StatusCode = File.Exists(Held(seg[2].Substring(0, seg[2].Length - 5)) + ".zip") ? 200 : 404;
        else if (seg.Length == 1 && seg[0] == "up.cgi" && req.HttpMethod == "POST")
            Upload(req, res);
        else
            res.StatusCode = 404;
    }

    // Stores the fields as <name>.txt and the zip part as <name>.zip; name = unixtime.lonx128.laty128.md5.
    static void Upload(HttpListenerRequest req, HttpListenerResponse res)
    {
        var m = Regex.Match(req.ContentType ?? "", "boundary=\"?([^\";]+)");
        if (!m.Success) { Answer(req, res, 400, "result=error\r\nreason=not multipart"); return; }
        var body = new MemoryStream();
        req.InputStream.CopyTo(body);
        var parts = Parts(body.ToArray(), m.Groups[1].Value);
        string F(string k) => parts.TryGetValue(k, out var p) ? Encoding.ASCII.GetString(p.Item2) : null;
        var keys = new[] { "id", "unixtime", "lonx128", "laty128", "lapx1000", "lapnum", "md5", "poi", "upkey" };
        var missing = keys.Where(k => F(k) == null).ToArray();
        if (missing.Length > 0) { Answer(req, res, 400, "result=error\r\nreason=missing " + string.Join(",", missing)); return; }
        string name = string.Join(".", F("unixtime"), F("lonx128"), F("laty128"), F("md5"));
        File.WriteAllLines(Held(name) + ".txt", keys.Select(k => k + "=" + F(k)));
        int zip = 0;
        if (parts.TryGetValue("zip", out var z))
        {
            File.WriteAllBytes(Held(name) + ".zip", z.Item2);
            zip = z.Item2.Length;
        }
        Console.WriteLine("sharelog: stored " + name + (zip > 0 ? " with a zip of " + zip + " bytes (" + z.Item1 + ")" : ""));
        Answer(req, res, 200, "result=ok\r\nname=" + name + "\r\nzip=" + zip);
    }

    static string Held(string name) => Path.Combine(dir, Path.GetFileName(name));

    static string[] Fields(string name) => File.Exists(Held(name) + ".txt") ? File.ReadAllLines(Held(name) + ".txt") : null;

    static void Answer(HttpListenerRequest req, HttpListenerResponse res, int code, string text)
    {
        res.StatusCode = code;
        res.ContentType = "text/plain";
        byte[] b = Encoding.ASCII.GetBytes(text + "\r\n");
        res.ContentLength64 = b.Length;
        if (req.HttpMethod != "HEAD") res.OutputStream.Write(b, 0, b.Length);
    }

    // multipart/form-data: part name -> (file name or null, bytes)
    static Dictionary<string, Tuple<string, byte[]>> Parts(byte[] body, string boundary)
    {
        var res = new Dictionary<string, Tuple<string, byte[]>>();
        byte[] all = new byte[] { 13, 10 }.Concat(body).ToArray(), delim = Encoding.ASCII.GetBytes("\r\n--" + boundary);
        for (int pos = Find(all, delim, 0); pos >= 0;)
        {
            int start = pos + delim.Length, next = Find(all, delim, start), head = Find(all, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
            if (next < 0 || head < 0 || head > next) break;
            string headers = Encoding.UTF8.GetString(all, start, head - start);
            var name = Regex.Match(headers, "\\bname=\"([^\"]*)\"");
            var file = Regex.Match(headers, "\\bfilename=\"([^\"]*)\"");
            if (name.Success)
                res[name.Groups[1].Value] = Tuple.Create(file.Success ? file.Groups[1].Value : null, all.Skip(head + 4).Take(next - head - 4).ToArray());
            pos = next;
        }
        return res;
    }

    static int Find(byte[] a, byte[] b, int from)
    {
        for (int i = from; i <= a.Length - b.Length; i++)
        {
            int j = 0;
            while (j < b.Length && a[i + j] == b[j]) j++;
            if (j == b.Length) return i;
        }
        return -1;
    }
}
