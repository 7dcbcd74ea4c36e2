/*
 * Runs a minimal SMTP dialogue on a background task and serves one connection at a time. Every
 * command gets 250 except DATA. The lines after DATA are collected until a lone dot and then
 * queued as one message.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Tests;
// The tests' own SMTP server on a free port of this machine: it accepts every message and keeps its text.
public class SmtpListener
{
    /// <summary>
    /// Port 0 lets the system pick a free port, which Port reads back once the listener has
    /// started.
    /// </summary>
    private readonly TcpListener listener = new(IPAddress.Loopback, 0);
    public ConcurrentQueue<string> Messages { get; } = new();
    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public SmtpListener()
    {
        listener.Start();
        _ = Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (true)
        {
            using var client = await listener.AcceptTcpClientAsync();
            using var stream = client.GetStream();
            using var reader = new StreamReader(stream);
            using var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
            await writer.WriteLineAsync("220 ready");
            StringBuilder? data = null;
            for (var line = await reader.ReadLineAsync(); line is not null && !line.StartsWith("QUIT"); line = await reader.ReadLineAsync())
            {
                if (data is not null && line != ".")
                {
                    data.AppendLine(line);
                    continue;
                }
                if (data is not null)
                {
                    Messages.Enqueue(data.ToString());
                }
                // Worked example: DATA is answered 354 and starts a buffer. The lone dot line then
                // queues the buffer and, since it is not DATA, is answered 250.
                data = line.StartsWith("DATA") ? new StringBuilder() : null;
                await writer.WriteLineAsync(data is null ? "250 OK" : "354 go on");
            }
            await writer.WriteLineAsync("221 bye");
        }
    }
}
