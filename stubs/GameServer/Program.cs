// Stands in for the game server: SolreTec.Common.Internal.LocalServer.LocalGameServer (devices paired by PIN)
// behind a TCP socket on 127.0.0.1, speaking TcpFraming; one session per connection. Typed lines steer it.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Google.Protobuf;
using org.ElvoMex.Core.Internal;
using org.ElvoMex.Tools.Internal;
using SolreTec.Common.Internal.LocalServer;
using ZalmeNo.Internal.Proto.QuadaNia;

const string Help = """
    <PIN>                  pair the device showing this PIN
    state                  the round, the flags and every device with its balances
    flag <name> <value>    set a flag: Maintenance <message>, BlockDevice <message>, LicenseKey <key>,
                           DisclaimerOn on, HomePlayQrBlock on, RTP <value>
    flag <name> off        clear it
    quit
    """;

var port = args.Length > 0 ? int.Parse(args[0]) : 7001;
var server = new LocalGameServer(false);
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"Game server on 127.0.0.1:{port}; 'help' lists the commands");
new Thread(() =>
{
    while (true)
    {
        var client = listener.AcceptTcpClient();
        new Thread(() => Serve(client)) { IsBackground = true }.Start();
    }
}) { IsBackground = true }.Start();

for (string line; (line = Console.ReadLine()?.Trim()) != null && line != "quit";)
{
    var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    Console.WriteLine(words[0] switch
    {
        "state" => server.Describe(),
        "flag" when words.Length == 3 => server.SetFlag(words[1], words[2] == "off" ? null : words[2]) ? "ok" : "unknown flag",
        _ when words.Length == 1 && int.TryParse(line, out _) => server.Pair(line) ? "paired" : "no device shows this PIN",
        _ => Help
    });
}

void Serve(TcpClient client)
{
    var remote = client.Client.RemoteEndPoint;
    Console.WriteLine($"{remote} connected");
    var stream = client.GetStream();
    var connection = server.Connect(response => Write(stream, response));
    try
    {
        for (byte[] payload; (payload = TcpFraming.Read(stream)) != null;)
        {
            var request = PClientRequest.Parser.ParseFrom(payload);
            if (request.Ping == null)
                Console.WriteLine($"{remote} {request.Module} token={request.Token.ToKeyString()} trx={request.Trx.ToKeyString()} macs={request.Auth?.MacAddresses.Count ?? 0}");
            Write(stream, connection.Handle(request));
        }
    }
    catch (Exception e)
    {
        Console.WriteLine($"{remote}: {e.Message}");
    }
    connection.Close();
    client.Dispose();
    Console.WriteLine($"{remote} closed");
}

static void Write(NetworkStream stream, PClientResponse response)
{
    try
    {
        lock (stream)
            TcpFraming.Write(stream, response.ToByteArray(), false);
    }
    catch (Exception)
    {
        // The reading side sees the connection end and closes it.
    }
}
