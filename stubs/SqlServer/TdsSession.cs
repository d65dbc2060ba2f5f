// Stand-in for SQL Server (a small TDS server over MariaDB), used only to run this project's code here.
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

namespace SqlServerStandIn;

/// <summary>One client connection: TDS packet framing, PRELOGIN, LOGIN7, then batches and RPCs.</summary>
public sealed class TdsSession
{
    private const byte SqlBatch = 1, Rpc = 3, TabularResult = 4, Attention = 6, Login7 = 16, PreLogin = 18;
    private static int _nextSpid = 51;

    private readonly TcpClient _client;
    private readonly NetworkStream _stream;
    private readonly string _mariaDbConnectionString;
    private readonly int _spid = Interlocked.Increment(ref _nextSpid);
    private int _packetSize = 4096, _newPacketSize;
    private uint _tdsVersion;
    private MariaDbBridge _bridge;

    public TdsSession(TcpClient client, string mariaDbConnectionString)
    {
        _client = client;
        _stream = client.GetStream();
        _mariaDbConnectionString = mariaDbConnectionString;
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                (byte type, byte[] payload) = ReadMessage();
                if (payload == null) break;
                var reply = new TdsWriter();
                bool keepOpen = Handle(type, payload, reply);
                WriteMessage(reply.ToArray());
                if (_newPacketSize > 0) (_packetSize, _newPacketSize) = (_newPacketSize, 0); // after LOGINACK
                if (!keepOpen) break;
            }
        }
        catch (Exception e) when (e is IOException or SocketException or EndOfStreamException)
        {
            // the client went away
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"session {_spid}: {e}");
        }
        finally
        {
            _bridge?.Dispose();
            _client.Dispose();
        }
    }

    /// <summary>Handles one request and fills the reply; returns false when the connection must close.</summary>
    private bool Handle(byte type, byte[] payload, TdsWriter reply)
    {
        switch (type)
        {
            case PreLogin:
                reply.Bytes(PreLoginReply());
                return true;
            case Login7:
                return Login(payload, reply);
            case SqlBatch:
            {
                int start = SkipAllHeaders(payload);
                string sql = Encoding.Unicode.GetString(payload, start, payload.Length - start);
                _bridge.RunBatch(sql, reply);
                return true;
            }
            case Rpc:
                _bridge.RunRpc(payload, SkipAllHeaders(payload), reply);
                return true;
            // An attention is answered with a DONE carrying the attention bit and nothing is
            // cancelled, unlike SQL Server, which stops the request in progress.
            case Attention:
                reply.DoneToken(TdsWriter.Done, TdsWriter.DoneAttn, 0, 0);
                return true;
            default:
                // Request types other than PRELOGIN, LOGIN7, batch, RPC and attention get error
                // 50000 and the connection stays open, where SQL Server would serve them.
                reply.Error(50000, 1, 16, $"TDS request type {type} is not supported by the stand-in");
                reply.DoneToken(TdsWriter.Done, TdsWriter.DoneError, 0, 0);
                return true;
        }
    }

    /// <summary>TDS 7.2+ batches and RPCs begin with ALL_HEADERS, whose first DWORD is its total length.</summary>
    private int SkipAllHeaders(byte[] payload) =>
        _tdsVersion >= 0x72000000 && payload.Length >= 4 ? BitConverter.ToInt32(payload, 0) : 0;

    private byte[] PreLoginReply()
    {
        // Options: VERSION, ENCRYPTION (not supported), INSTOPT, MARS; then the terminator and the data.
        var options = new (byte Token, byte[] Data)[]
        {
            (0, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }),
            (1, new byte[] { 2 }), // ENCRYPT_NOT_SUP
            (2, new byte[] { 0 }),
            (4, new byte[] { 0 }),
        };
        var w = new TdsWriter();
        int offset = options.Length * 5 + 1;
        foreach (var (token, data) in options)
        {
            w.U8(token);
            w.U8((byte)(offset >> 8)); w.U8((byte)offset);
            w.U8((byte)(data.Length >> 8)); w.U8((byte)data.Length);
            offset += data.Length;
        }
        w.U8(0xFF);
        foreach (var (_, data) in options) w.Bytes(data);
        return w.ToArray();
    }

    /// <summary>
    /// Only the TDS version, packet size and database name are read from LOGIN7. The user name and
    /// password are ignored and the MariaDB connection string alone decides access, whereas SQL
    /// Server checks the credentials. A failed login carries the MariaDB error number, not SQL
    /// Server's.
    /// </summary>
    private bool Login(byte[] p, TdsWriter reply)
    {
        _tdsVersion = BitConverter.ToUInt32(p, 4);
        int requestedPacketSize = BitConverter.ToInt32(p, 8);
        string database = Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, 68), BitConverter.ToUInt16(p, 70) * 2);
        try
        {
            _bridge = new MariaDbBridge(_mariaDbConnectionString, database);
        }
        catch (Exception e)
        {
            reply.Error(e is MySqlException m ? m.Number : 4060, 1, 14, e.Message);
            reply.DoneToken(TdsWriter.Done, TdsWriter.DoneError, 0, 0);
            return false;
        }

        if (database.Length > 0) reply.EnvChange(1, database, "master");
        reply.CollationChange();
        reply.LoginAck(_tdsVersion);
        int packetSize = requestedPacketSize is >= 512 and <= 32767 ? requestedPacketSize : 4096;
        reply.EnvChange(4, packetSize.ToString(), _packetSize.ToString());
        reply.DoneToken(TdsWriter.Done, TdsWriter.DoneFinal, 0, 0);
        _newPacketSize = packetSize;
        return true;
    }

    /// <summary>Reads packets up to the one with the end-of-message bit; null payload at end of stream.</summary>
    private (byte Type, byte[] Payload) ReadMessage()
    {
        var payload = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            if (!ReadExactly(header, payload.Length == 0)) return (0, null);
            int length = (header[2] << 8) | header[3];
            var body = new byte[length - 8];
            ReadExactly(body, false);
            payload.Write(body);
            if ((header[1] & 0x01) != 0) return (header[0], payload.ToArray());
        }
    }

    private bool ReadExactly(byte[] buffer, bool endAllowed)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = _stream.Read(buffer, read, buffer.Length - read);
            if (n == 0)
            {
                if (endAllowed && read == 0) return false;
                throw new EndOfStreamException();
            }
            read += n;
        }
        return true;
    }

    /// <summary>Sends a tabular-result message, split into packets of the negotiated size.</summary>
    private void WriteMessage(byte[] payload)
    {
        int chunk = _packetSize - 8;
        byte packetId = 1;
        int offset = 0;
        do
        {
            int size = Math.Min(chunk, payload.Length - offset);
            bool last = offset + size == payload.Length;
            var packet = new byte[size + 8];
            packet[0] = TabularResult;
            packet[1] = last ? (byte)1 : (byte)0;
            packet[2] = (byte)((size + 8) >> 8); packet[3] = (byte)(size + 8);
            packet[4] = (byte)(_spid >> 8); packet[5] = (byte)_spid;
            packet[6] = packetId++;
            Array.Copy(payload, offset, packet, 8, size);
            _stream.Write(packet);
            offset += size;
        } while (offset < payload.Length);
    }
}
