// Stand-in SQL Server (not SQL Server): the TCP listener and one session per connection (login, requests, attention).
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace SqlServer.StandIn;

/// <summary>Listens on 127.0.0.1 and serves each connection as a session of its own.</summary>
public sealed class TdsServer : IDisposable
{
    private TcpListener? _listener;
    internal Databases Databases { get; } = new();

    public int Port { get; private set; }

    /// <summary>Starts listening; port 0 takes a free one (see <see cref="Port"/>).</summary>
    public void Start(int port = 0)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        new Thread(Accept) { IsBackground = true, Name = "tds-accept" }.Start();
    }

    private void Accept()
    {
        try
        {
            while (true)
            {
                var client = _listener!.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() => new Session(client, Databases).Run()) { IsBackground = true, Name = "tds-session" }.Start();
            }
        }
        catch (SocketException)
        {
        }
        catch (InvalidOperationException)
        {
            // the listener was stopped (or disposed, an ObjectDisposedException) between two accepts
        }
    }

    public void Dispose()
    {
        _listener?.Stop();
        Databases.Dispose();
    }
}

/// <summary>One client connection: PRELOGIN, LOGIN7, then SQL batches, RPC requests and attentions.</summary>
internal sealed class Session
{
    private const byte SqlBatch = 1, Rpc = 3, Attention = 6, Login7 = 0x10, PreLogin = 0x12;

    private readonly TcpClient _client;
    private readonly NetworkStream _stream;
    private readonly BlockingCollection<(byte type, byte[] data)> _requests = new();
    private readonly Databases _databases;
    private int _packetSize = 4096;
    private volatile bool _attention;

    public Session(TcpClient client, Databases databases)
    {
        _client = client;
        _stream = client.GetStream();
        _databases = databases;
    }

    public bool AttentionPending => _attention;

    public void Run()
    {
        using var client = _client;
        try
        {
            var (type, data) = ReadMessage();
            if (type == PreLogin)
            {
                Send(PreLoginResponse());
                (type, data) = ReadMessage();
            }

            if (type != Login7)
                return;
            using var engine = Login(data);
            if (engine is null)
                return;

            new Thread(ReadRequests) { IsBackground = true, Name = "tds-reader" }.Start();
            foreach (var (requestType, request) in _requests.GetConsumingEnumerable())
            {
                var writer = new TdsWriter();
                if (requestType == Attention)
                {
                    _attention = false;
                    writer.Done(TdsWriter.DoneAttention, 0, 0);
                    Send(writer.ToArray());
                    continue;
                }

                if (requestType == SqlBatch)
                    engine.ExecuteBatch(SkipHeaders(request, out var position).Chars((request.Length - position) / 2), writer);
                else if (requestType == Rpc)
                    engine.ExecuteRpc(SkipHeaders(request, out _), writer);
                if (!_attention)
                    Send(writer.ToArray());
            }
        }
        catch (Exception)
        {
            // the client went away, or sent what this stand-in can't read: the session ends
        }
        finally
        {
            _requests.CompleteAdding();
        }
    }

    private static TdsReader SkipHeaders(byte[] request, out int position)
    {
        position = BitConverter.ToInt32(request, 0);
        return new TdsReader(request, position);
    }

    private void ReadRequests()
    {
        try
        {
            while (true)
            {
                var message = ReadMessage();
                if (message.type == Attention)
                    _attention = true;
                _requests.Add(message);
            }
        }
        catch (Exception)
        {
            _requests.CompleteAdding();
        }
    }

    private (byte type, byte[] data) ReadMessage()
    {
        var data = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            _stream.ReadExactly(header);
            var length = (header[2] << 8) | header[3];
            var body = new byte[length - 8];
            _stream.ReadExactly(body);
            data.Write(body);
            if ((header[1] & 0x01) != 0)
                return (header[0], data.ToArray());
        }
    }

    private void Send(byte[] message)
    {
        byte packetId = 1;
        var offset = 0;
        do
        {
            var size = Math.Min(_packetSize - 8, message.Length - offset);
            var last = offset + size >= message.Length;
            var packet = new byte[size + 8];
            packet[0] = 4;
            packet[1] = last ? (byte)1 : (byte)0;
            packet[2] = (byte)(packet.Length >> 8);
            packet[3] = (byte)packet.Length;
            // Bytes 4 and 5 of a TDS packet header carry the server process id. This stub writes
            // the same fixed value for every session, whereas SQL Server gives each session its
            // own.
            packet[5] = 0x33;
            packet[6] = packetId++;
            Array.Copy(message, offset, packet, 8, size);
            _stream.Write(packet);
            offset += size;
        } while (offset < message.Length);
    }

    private static byte[] PreLoginResponse()
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS; then the option data
        (byte token, byte[] value)[] options =
        [
            (0, [16, 0, 0x03, 0xE8, 0, 0]), (1, [2]), (2, [0]), (3, [0, 0, 0, 0]), (4, [0])
        ];
        var response = new List<byte>();
        var offset = options.Length * 5 + 1;
        foreach (var (token, value) in options)
        {
            response.AddRange([token, (byte)(offset >> 8), (byte)offset, 0, (byte)value.Length]);
            offset += value.Length;
        }

        response.Add(0xFF);
        foreach (var (_, value) in options)
            response.AddRange(value);
        return response.ToArray();
    }

    private Engine? Login(byte[] data)
    {
        var reader = new TdsReader(data);
        reader.Position = 8;
        var packetSize = reader.Int();
        string Field(int at)
        {
            reader.Position = at;
            var offset = reader.UShort();
            var length = reader.UShort();
            reader.Position = offset;
            return reader.Chars(length);
        }

        // Only the user and database fields of LOGIN7 are read. The password is never checked, so
        // any login succeeds here as long as the database exists, unlike SQL Server, which
        // authenticates the login.
        var user = Field(40);
        var database = Field(68);
        if (database.Length == 0)
            database = "master";

        var writer = new TdsWriter();
        if (!_databases.Exists(database))
        {
            writer.Message(true, 4060, 1, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.");
            writer.Done(TdsWriter.DoneError, 0, 0);
            Send(writer.ToArray());
            return null;
        }

        _packetSize = packetSize is >= 512 and <= 32767 ? packetSize : 4096;
        var engine = new Engine(_databases, database, user, this);
        writer.EnvChange(1, database, "master");
        writer.CollationChange();
        writer.Message(false, 5701, 2, 0, $"Changed database context to '{database}'.");
        writer.LoginAck();
        writer.EnvChange(4, _packetSize.ToString(), _packetSize.ToString());
        writer.Done(0, 0, 0);
        Send(writer.ToArray());
        return engine;
    }
}
