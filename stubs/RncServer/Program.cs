// Stand-in for the remote network server, which cannot be had here. It speaks the line protocol
// that RNCService's RncClient and MessageWorker use, over TLS with the self-signed certificate
// for localhost beside this file (cert.pem, key.pem). It hands out member addresses and answers
// target lists; it carries no network traffic and checks no ticket.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace RncServer;

public static class Program
{
    public static void Main(string[] args)
    {
        var server = new Server();
        server.Start(args.Length > 0 ? int.Parse(args[0]) : 10239);
        Console.WriteLine($"Stand-in RNC server listening on 127.0.0.1:{server.Port}");
        Thread.Sleep(Timeout.Infinite);
    }
}

/// <summary>
/// Accepts members on 127.0.0.1. "HELLO ticket name version" gives the member the lowest unused
/// address 10.238.0.N; "TARGETLIST" answers the connected members that share the asker's ticket.
/// A member is dropped when its connection ends.
/// </summary>
public class Server
{
    private record Member(string Ticket, string Name, string Version, string Address);

    private readonly X509Certificate2 certificate = LoadCertificate();
    private readonly List<Member> members = new();
    private TcpListener? listener;

    public int Port { get; private set; }

    public void Start(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        _ = Task.Run(AcceptLoop);
    }

    public void Stop() => listener?.Stop();

    private static X509Certificate2 LoadCertificate()
    {
        var pem = X509Certificate2.CreateFromPemFile(Path.Combine(AppContext.BaseDirectory, "cert.pem"),
                                                     Path.Combine(AppContext.BaseDirectory, "key.pem"));
        // Windows' TLS needs the key in a key store, which a PKCS#12 round trip gives it.
        return X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pkcs12), null);
    }

    private async Task AcceptLoop()
    {
        while (true)
        {
            TcpClient tcp;
            try { tcp = await listener!.AcceptTcpClientAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Serve(tcp));
        }
    }

    private async Task Serve(TcpClient tcp)
    {
        Member? member = null;
        try
        {
            using var ssl = new SslStream(tcp.GetStream());
            await ssl.AuthenticateAsServerAsync(certificate);
            var reader = new StreamReader(ssl, Encoding.UTF8);
            string? line;
            while ((line = await reader.ReadLineAsync()) != null)
            {
                string reply;
                if (line.StartsWith("HELLO "))
                {
                    // Split on single spaces so that an empty ticket keeps its place.
                    string[] parts = line.Split(' ');
                    lock (members)
                    {
                        if (member != null) members.Remove(member);
                        member = new Member(parts[1], parts.Length > 2 ? parts[2] : "",
                                            parts.Length > 3 ? parts[3] : "", NextAddress());
                        members.Add(member);
                    }
                    Console.WriteLine($"{member.Name} joined as {member.Address}");
                    reply = "IP " + member.Address;
                }
                else if (line == "TARGETLIST")
                {
                    reply = "TARGETLIST " + TargetList(member);
                }
                else
                {
                    continue;
                }
                await ssl.WriteAsync(Encoding.UTF8.GetBytes(reply + "\n"));
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Connection error: " + ex.Message);
        }
        finally
        {
            if (member != null)
            {
                lock (members) members.Remove(member);
                Console.WriteLine($"{member.Name} left");
            }
            tcp.Close();
        }
    }

    private string NextAddress()
    {
        for (int n = 1; ; n++)
        {
            string address = "10.238.0." + n;
            if (!members.Any(m => m.Address == address)) return address;
        }
    }

    private string TargetList(Member? asker)
    {
        lock (members)
        {
            var entries = members.Where(m => asker != null && m.Ticket == asker.Ticket)
                                 .Select(m => $"{m.Version} Member {m.Name} IP:{m.Address}")
                                 .ToList();
            return entries.Count == 0 ? "?" : string.Join("; ", entries);
        }
    }
}
