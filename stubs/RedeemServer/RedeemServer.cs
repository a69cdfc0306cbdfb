// Stand-in for the customer-support redeem server that CodeRedeemController posts codes to (that server is not reachable from here): a small working replacement on this machine's loopback, on a free port, with its own small store of codes. A POST with "supportid" answers "success" with the code's coins and items the first time, "claimed" after that, "not found" for a code it does not hold.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

public sealed class RedeemServer : IDisposable
{
    sealed class Grant
    {
        public int currency;
        public List<Dictionary<string, string>> items = new List<Dictionary<string, string>>();
    }

    readonly HttpListener listener = new HttpListener();
    readonly Dictionary<string, Grant> codes = new Dictionary<string, Grant>(StringComparer.OrdinalIgnoreCase);
    readonly HashSet<string> claimed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    readonly object storeLock = new object();

    public string url { get; private set; }

    public RedeemServer()
    {
        hold("PIFFLE-COINS", 250);
        hold("PIFFLE-HELPER", 100, item("mallet", "powerup", "3"), item("bouncevision", "boost", "1"));
        hold("PIFFLE-SORRY", 500, item("infinitelives", "lives", "1"));

        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        url = "http://127.0.0.1:" + port + "/redeem";
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(serve) { IsBackground = true, Name = "RedeemServer" }.Start();
        Console.Out.WriteLine("[RedeemServer] Listening at " + url + " with " + codes.Count + " codes");
    }

    void hold(string code, int currency, params Dictionary<string, string>[] items)
    {
        codes[code] = new Grant { currency = currency, items = new List<Dictionary<string, string>>(items) };
    }

    static Dictionary<string, string> item(string itemID, string itemType, string itemArgs)
    {
        return new Dictionary<string, string> { { "itemID", itemID }, { "itemType", itemType }, { "itemArgs", itemArgs } };
    }

    void serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            string answer;
            try
            {
                answer = redeem(context.Request);
            }
            catch (Exception e)
            {
                answer = JsonSerializer.Serialize(new Dictionary<string, object> { { "errorMessage", e.Message } });
            }
            byte[] body = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    string redeem(HttpListenerRequest request)
    {
        string form;
        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
        {
            form = reader.ReadToEnd();
        }
        string code = null;
        foreach (string pair in form.Split('&'))
        {
            int equals = pair.IndexOf('=');
            if (equals > 0 && WebUtility.UrlDecode(pair.Substring(0, equals)) == "supportid")
            {
                code = WebUtility.UrlDecode(pair.Substring(equals + 1)).Trim();
            }
        }

        Grant grant;
        string message;
        lock (storeLock)
        {
            if (string.IsNullOrEmpty(code) || !codes.TryGetValue(code, out grant))
            {
                grant = null;
                message = "not found";
            }
            else if (!claimed.Add(code))
            {
                grant = null;
                message = "claimed";
            }
            else
            {
                message = "success";
            }
        }
        Console.Out.WriteLine("[RedeemServer] " + (code ?? "no code") + ": " + message);

        var reply = new Dictionary<string, object> { { "message", message } };
        if (grant != null)
        {
            reply["data"] = new List<object> { new Dictionary<string, object> { { "currency", grant.currency }, { "items", grant.items } } };
        }
        return JsonSerializer.Serialize(reply);
    }

    public void Dispose()
    {
        listener.Close();
    }
}
