// Stand-in for SQL Server (a small TDS server over MariaDB), used only to run this project's code here.
using System.Text;

namespace SqlServerStandIn;

public sealed class RpcParameter
{
    public string Name;
    public object Value;
}

/// <summary>An RPC request (packet type 3): procedure name or id, and its parameters.</summary>
public sealed class RpcRequest
{
    public string ProcName;
    public int ProcId;
    public List<RpcParameter> Parameters = new List<RpcParameter>();

    private readonly byte[] _data;
    private int _pos;

    private RpcRequest(byte[] data, int start) { _data = data; _pos = start; }

    /// <summary>Parses the first RPC of the payload; <paramref name="start"/> is past ALL_HEADERS.</summary>
    public static RpcRequest Parse(byte[] payload, int start)
    {
        var r = new RpcRequest(payload, start);
        int nameLength = r.U16();
        if (nameLength == 0xFFFF) r.ProcId = r.U16();
        else r.ProcName = Encoding.Unicode.GetString(r.Take(nameLength * 2));
        r.U16(); // option flags
        // Only the first RPC is read and later ones in the batch are dropped, whereas SQL Server
        // runs each RPC in turn.
        while (r._pos < payload.Length && payload[r._pos] < 0x80) // 0x80/0xFF/0xFE: next RPC of a batch
        {
            string name = r.BVarchar();
            r.U8(); // status flags (output parameters are treated as input)
            r.Parameters.Add(new RpcParameter { Name = name, Value = r.Value() });
        }
        return r;
    }

    private byte U8() => _data[_pos++];
    private int U16() { int v = BitConverter.ToUInt16(_data, _pos); _pos += 2; return v; }
    private int I32() { int v = BitConverter.ToInt32(_data, _pos); _pos += 4; return v; }
    private byte[] Take(int n) { byte[] b = _data.AsSpan(_pos, n).ToArray(); _pos += n; return b; }
    private string BVarchar() => Encoding.Unicode.GetString(Take(U8() * 2));

    private static long Unsigned(byte[] b, int offset, int size)
    {
        long v = 0;
        for (int i = size - 1; i >= 0; i--) v = (v << 8) | b[offset + i];
        return v;
    }

    private static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);

    /// <summary>Reads TYPE_INFO and then the value of one parameter.</summary>
    private object Value()
    {
        byte type = U8();
        switch (type)
        {
            case 0x1F: return DBNull.Value;                       // NULL
            case 0x30: return U8();                               // tinyint
            case 0x32: return U8() != 0;                          // bit
            case 0x34: return (short)U16();                       // smallint
            case 0x38: return I32();                              // int
            case 0x7F: return BitConverter.ToInt64(Take(8));      // bigint
            case 0x3B: return BitConverter.ToSingle(Take(4));     // real
            case 0x3E: return BitConverter.ToDouble(Take(8));     // float
            case 0x3D: return DateTimeValue(Take(8));             // datetime
            case 0x3A: return DateTimeValue(Take(4));             // smalldatetime
            case 0x3C: return Money(Take(8));                     // money
            case 0x7A: return Money(Take(4));                     // smallmoney

            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24: // INTN BITN FLTN DATETIMN MONEYN GUID
            {
                U8(); // declared length
                int length = U8();
                if (length == 0) return DBNull.Value;
                byte[] b = Take(length);
                switch (type)
                {
                    case 0x26: return length == 1 ? b[0] : length == 2 ? BitConverter.ToInt16(b) : length == 4 ? BitConverter.ToInt32(b) : BitConverter.ToInt64(b);
                    case 0x68: return b[0] != 0;
                    case 0x6D: return length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
                    case 0x6F: return DateTimeValue(b);
                    case 0x6E: return Money(b);
                    default: return new Guid(b);
                }
            }

            case 0x6A: case 0x6C: // DECIMALN NUMERICN
            {
                U8(); U8(); // length, precision
                byte scale = U8();
                int length = U8();
                if (length == 0) return DBNull.Value;
                bool negative = U8() == 0;
                var m = new byte[16];
                Take(length - 1).CopyTo(m, 0); // a .NET decimal fits in the low 12 bytes
                return new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), negative, scale);
            }

            case 0x28: // DATEN
                return U8() == 0 ? DBNull.Value : DateTime.MinValue.AddDays(Unsigned(Take(3), 0, 3));

            case 0x29: case 0x2A: case 0x2B: // TIMEN DATETIME2N DATETIMEOFFSETN
            {
                int scale = U8();
                int length = U8();
                if (length == 0) return DBNull.Value;
                byte[] b = Take(length);
                int timeLength = length - (type == 0x29 ? 0 : 3) - (type == 0x2B ? 2 : 0);
                long ticks = Unsigned(b, 0, timeLength) * (long)Math.Pow(10, 7 - scale);
                if (type == 0x29) return new TimeSpan(ticks);
                DateTime dt = DateTime.MinValue.AddDays(Unsigned(b, timeLength, 3)).AddTicks(ticks);
                if (type == 0x2A) return dt;
                var offset = TimeSpan.FromMinutes(BitConverter.ToInt16(b, timeLength + 3));
                return new DateTimeOffset(dt, TimeSpan.Zero).ToOffset(offset);
            }

            case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD: // (n)varchar (n)char varbinary binary
            {
                int maxLength = U16();
                bool binary = type == 0xA5 || type == 0xAD;
                if (!binary) Take(5); // collation
                byte[] data;
                if (maxLength == 0xFFFF) data = Plp();
                else { int length = U16(); data = length == 0xFFFF ? null : Take(length); }
                return Text(data, type, binary);
            }

            case 0x23: case 0x63: case 0x22: // text ntext image
            {
                I32(); // max length
                if (type != 0x22) Take(5);
                int length = I32();
                return Text(length == -1 ? null : Take(length), type, type == 0x22);
            }

            case 0xF1: // xml
            {
                if (U8() == 1) { BVarchar(); BVarchar(); Take(U16() * 2); } // schema collection
                byte[] data = Plp();
                return data == null ? DBNull.Value : Encoding.Unicode.GetString(data).TrimStart('\uFEFF');
            }

            // Other types, such as table-valued parameters, sql_variant or CLR types, are refused
            // here, though SQL Server accepts them.
            default:
                throw new NotSupportedException($"TDS parameter type 0x{type:X2} is not supported by the stand-in");
        }
    }

    private static object Text(byte[] data, byte type, bool binary)
    {
        if (data == null) return DBNull.Value;
        if (binary) return data;
        bool unicode = type == 0xE7 || type == 0xEF || type == 0x63;
        // The sent collation is ignored, and single-byte text is always decoded as code page 1252,
        // whereas SQL Server uses the code page of that collation.
        return unicode ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(1252).GetString(data);
    }

    private byte[] Plp()
    {
        long total = BitConverter.ToInt64(Take(8));
        if (total == -1) return null;
        var data = new MemoryStream();
        for (int chunk = I32(); chunk != 0; chunk = I32()) data.Write(Take(chunk));
        return data.ToArray();
    }

    private static DateTime DateTimeValue(byte[] b)
    {
        if (b.Length == 4) return Epoch1900.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
        long ticks300 = BitConverter.ToUInt32(b, 4);
        return Epoch1900.AddDays(BitConverter.ToInt32(b, 0)).AddTicks((ticks300 * 10_000_000 + 150) / 300);
    }

    private static decimal Money(byte[] b)
    {
        long raw = b.Length == 4 ? BitConverter.ToInt32(b) : ((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4);
        return raw / 10000m;
    }
}
