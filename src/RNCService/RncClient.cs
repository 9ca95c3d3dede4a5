using System.Net.Security;
using System.Net.Sockets;
using System.Text;

namespace RNCService;

/// <summary>
/// The TLS connection to the remote network server. Messages are UTF-8 text lines ending in "\n";
/// every line received is handed to Program.mw.
/// </summary>
public class RncClient
{
    private readonly object writeLock = new();
    private TcpClient? tcp;
    private SslStream? ssl;

    /// <summary>
    /// Connects and authenticates the server with the default certificate validation, records
    /// the negotiated TLS parameters and starts the receive loop. Failures throw.
    /// </summary>
    public void Connect(string address, int port)
    {
        tcp = new TcpClient();
        tcp.Connect(address, port);
        ssl = new SslStream(tcp.GetStream());
        ssl.AuthenticateAsClient(address);

        Program.rncSslProtocol = ssl.SslProtocol.ToString();
#pragma warning disable SYSLIB0058 // The TLS page shows these legacy fields as they are.
        Program.rncSslCipherAlgorithm = ssl.CipherAlgorithm.ToString();
        Program.rncSslCipherStrength = ssl.CipherStrength.ToString();
        Program.rncSslHashAlgorithm = ssl.HashAlgorithm.ToString();
#pragma warning restore SYSLIB0058
        Program.rncSslCipherSuite = ssl.NegotiatedCipherSuite.ToString();
        Console.WriteLine($"Connected to {address}:{port} ({Program.rncSslProtocol}, {Program.rncSslCipherSuite})");

        var reader = new StreamReader(ssl, new UTF8Encoding(false));
        new Thread(() => ReceiveLoop(reader)) { IsBackground = true }.Start();
    }

    private static void ReceiveLoop(StreamReader reader)
    {
        try
        {
            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                Program.mw?.HandleMessage(line);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Server connection error: " + ex.Message);
        }
        Console.WriteLine("Server connection closed");
    }

    /// <summary>
    /// Sends one line. Writes from several requests are serialised so that lines never interleave.
    /// </summary>
    public void SendDataToServer(string data)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(data + "\n");
        lock (writeLock)
        {
            if (ssl == null) throw new InvalidOperationException("Not connected to the server");
            ssl.Write(bytes);
            ssl.Flush();
        }
    }

    public void Close()
    {
        lock (writeLock)
        {
            ssl?.Dispose();
            ssl = null;
        }
        tcp?.Close();
    }
}
