// Replacement for the two web services the game asks for its address and its region (icanhazip.com and
// ip-api.com's XML API): not those services. A small HTTP server on 127.0.0.1 that a run reaches by pointing
// http_proxy at it: it answers the caller's address, and the region of an address from a ranges file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading.Tasks;

public static class RegionServer
{
    /// <summary>Arguments: PORT [RANGES_FILE]</summary>
    public static void Main(string[] args)
    {
        var listener = Start(int.Parse(args[0]), args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "ranges.txt"));
        Console.WriteLine("IP and region service on http://" + listener.LocalEndpoint);
        Task.Delay(-1).Wait();
    }

    public static TcpListener Start(int port, string rangesFile)
    {
        var ranges = File.ReadAllLines(rangesFile).Where(l => l.Trim() != "" && !l.StartsWith("#"))
            .Select(l => l.Split(',', 3).Select(f => f.Trim()).ToArray()).ToList();
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client, ranges));
            }
        });
        return listener;
    }

    static void Serve(TcpClient client, List<string[]> ranges)
    {
        using (client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            var target = reader.ReadLine()?.Split(' ');
            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
            // Through a proxy the request names the whole URL.
            var url = new Uri(new Uri("http://localhost"), target?.Length > 1 ? target[1] : "/");
            string status = "200 OK", type = "text/plain", body;
            if (url.Host == "icanhazip.com")
                body = ((IPEndPoint)client.Client.RemoteEndPoint).Address + "\n";
            else if (url.Host == "ip-api.com" && url.AbsolutePath.StartsWith("/xml/"))
            {
                type = "application/xml";
                body = Lookup(Uri.UnescapeDataString(url.AbsolutePath.Substring(5)).Trim(), ranges);
            }
            else
            {
                status = "404 Not Found";
                body = "not found\n";
            }
            var bytes = Encoding.UTF8.GetBytes(body);
            stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: " + type + "; charset=utf-8\r\nContent-Length: "
                + bytes.Length + "\r\nConnection: close\r\n\r\n"));
            stream.Write(bytes);
        }
    }

    /// <summary>ip-api's XML form: status, country, countryCode, then the address; or status fail, a message and the address.</summary>
    static string Lookup(string address, List<string[]> ranges)
    {
        var range = IPAddress.TryParse(address, out var ip) ? ranges.FirstOrDefault(r => Contains(r[0], ip)) : null;
        return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><query>" + (range == null
            ? "<status>fail</status><message>" + (ip == null ? "invalid query" : "no range holds this address") + "</message>"
            : "<status>success</status><country>" + SecurityElement.Escape(range[2]) + "</country><countryCode>" + SecurityElement.Escape(range[1]) + "</countryCode>")
            + "<query>" + SecurityElement.Escape(address) + "</query></query>";
    }

    static bool Contains(string cidr, IPAddress address)
    {
        var parts = cidr.Split('/');
        byte[] network = IPAddress.Parse(parts[0]).GetAddressBytes(), bytes = address.GetAddressBytes();
        if (network.Length != bytes.Length) return false;
        int bits = parts.Length > 1 ? int.Parse(parts[1]) : network.Length * 8;
        for (int i = 0; i < network.Length; i++, bits -= 8)
        {
            int mask = bits >= 8 ? 0xFF : bits <= 0 ? 0 : (0xFF << (8 - bits)) & 0xFF;
            if ((network[i] & mask) != (bytes[i] & mask)) return false;
        }
        return true;
    }
}
