// Stand-in for SQL Server (a small TDS server over MariaDB), used only to run this project's code here.
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>How a result column travels to the client.</summary>
public enum ColumnKind { Int, Bit, Decimal, Float, DateTime2, Time, Guid, NVarChar, VarBinary, Xml }

public sealed class OutColumn
{
    public string Name;
    public ColumnKind Kind;
    public int Length;  // byte size of INTN/FLTN values
    public bool Max;    // NVarChar/VarBinary: (max), sent as PLP
    public byte Precision, Scale;
}

/// <summary>Builds the payload of a tabular-result message (token stream, TDS 7.2+ layout).</summary>
public sealed class TdsWriter
{
    public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    public const ushort DoneFinal = 0, DoneMore = 0x1, DoneError = 0x2, DoneCount = 0x10, DoneAttn = 0x20;
    public const ushort CmdSelect = 0xC1, CmdOther = 0xC3;

    // Latin1_General_CI_AS-like collation (LCID 0x0409, code page 1252).
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    private readonly MemoryStream _buffer = new MemoryStream();

    public byte[] ToArray() => _buffer.ToArray();

    public void U8(byte v) => _buffer.WriteByte(v);
    public void U16(int v) { U8((byte)v); U8((byte)(v >> 8)); }
    public void I32(int v) => _buffer.Write(BitConverter.GetBytes(v));
    public void I64(long v) => _buffer.Write(BitConverter.GetBytes(v));
    public void Bytes(byte[] v) => _buffer.Write(v);
    public void BVarchar(string s) { U8((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarchar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    /// <summary>Writes a token whose body is preceded by a 2-byte length.</summary>
    private void Token(byte token, Action<TdsWriter> body)
    {
        var inner = new TdsWriter();
        body(inner);
        byte[] bytes = inner.ToArray();
        U8(token);
        U16(bytes.Length);
        Bytes(bytes);
    }

    public void DoneToken(byte token, ushort status, ushort curCmd, long rowCount)
    {
        U8(token);
        U16(status);
        U16(curCmd);
        I64(rowCount);
    }

    public void Error(int number, byte state, byte severity, string message) => Token(0xAA, w =>
    {
        w.I32(number);
        w.U8(state);
        w.U8(severity);
        w.UsVarchar(message);
        w.BVarchar("SqlServerStandIn");
        w.BVarchar("");
        w.I32(1);
    });

    public void EnvChange(byte type, string newValue, string oldValue) => Token(0xE3, w =>
    {
        w.U8(type);
        w.BVarchar(newValue);
        w.BVarchar(oldValue);
    });

    public void CollationChange() => Token(0xE3, w =>
    {
        w.U8(7);
        w.U8((byte)Collation.Length);
        w.Bytes(Collation);
        w.U8(0);
    });

    public void LoginAck(uint tdsVersion) => Token(0xAD, w =>
    {
        w.U8(1); // SQL_TSQL
        w.U8((byte)(tdsVersion >> 24)); w.U8((byte)(tdsVersion >> 16)); w.U8((byte)(tdsVersion >> 8)); w.U8((byte)tdsVersion);
        w.BVarchar("Microsoft SQL Server");
        w.U8(15); w.U8(0); w.U8(0x07); w.U8(0xD0); // 15.0.2000
    });

    public void ReturnStatus(int value) { U8(0x79); I32(value); }

    public void ColMetadata(IReadOnlyList<OutColumn> columns)
    {
        U8(0x81);
        U16(columns.Count);
        foreach (OutColumn c in columns)
        {
            I32(0);      // user type
            // Every column is flagged nullable here, and non-max nvarchar and varbinary columns
            // are declared as 8000 bytes, where SQL Server sends each column's real nullability
            // and declared length.
            U16(0x0001); // nullable
            switch (c.Kind)
            {
                case ColumnKind.Int: U8(0x26); U8((byte)c.Length); break;
                case ColumnKind.Bit: U8(0x68); U8(1); break;
                case ColumnKind.Decimal: U8(0x6A); U8((byte)DecimalLength(c.Precision)); U8(c.Precision); U8(c.Scale); break;
                case ColumnKind.Float: U8(0x6D); U8((byte)c.Length); break;
                // datetime2 and time always go out with scale 7 here, while SQL Server sends the
                // scale the column was declared with.
                case ColumnKind.DateTime2: U8(0x2A); U8(7); break;
                case ColumnKind.Time: U8(0x29); U8(7); break;
                case ColumnKind.Guid: U8(0x24); U8(16); break;
                case ColumnKind.NVarChar: U8(0xE7); U16(c.Max ? 0xFFFF : 8000); Bytes(Collation); break;
                case ColumnKind.VarBinary: U8(0xA5); U16(c.Max ? 0xFFFF : 8000); break;
                case ColumnKind.Xml: U8(0xF1); U8(0); break;
            }
            BVarchar(c.Name);
        }
    }

    public void Row(IReadOnlyList<OutColumn> columns, object[] values)
    {
        U8(0xD1);
        for (int i = 0; i < columns.Count; i++)
        {
            OutColumn c = columns[i];
            object v = values[i];
            bool isNull = v == null || v is DBNull;
            switch (c.Kind)
            {
                case ColumnKind.Int:
                    if (isNull) { U8(0); break; }
                    U8((byte)c.Length);
                    long n = Convert.ToInt64(v);
                    for (int b = 0; b < c.Length; b++) U8((byte)(n >> (8 * b)));
                    break;
                case ColumnKind.Bit:
                    if (isNull) U8(0); else { U8(1); U8(Convert.ToBoolean(v) ? (byte)1 : (byte)0); }
                    break;
                case ColumnKind.Decimal:
                    if (isNull) { U8(0); break; }
                    WriteDecimal(Convert.ToDecimal(v), c.Precision, c.Scale);
                    break;
                case ColumnKind.Float:
                    if (isNull) { U8(0); break; }
                    U8((byte)c.Length);
                    Bytes(c.Length == 4 ? BitConverter.GetBytes(Convert.ToSingle(v)) : BitConverter.GetBytes(Convert.ToDouble(v)));
                    break;
                case ColumnKind.DateTime2:
                    if (isNull) { U8(0); break; }
                    var dt = (DateTime)v;
                    U8(8);
                    WriteUnsigned(dt.TimeOfDay.Ticks, 5);
                    WriteUnsigned((dt.Date - DateTime.MinValue).Days, 3);
                    break;
                case ColumnKind.Time:
                    if (isNull) { U8(0); break; }
                    U8(5);
                    WriteUnsigned(((TimeSpan)v).Ticks, 5);
                    break;
                case ColumnKind.Guid:
                    if (isNull) { U8(0); break; }
                    U8(16);
                    Bytes(((Guid)v).ToByteArray());
                    break;
                case ColumnKind.NVarChar:
                case ColumnKind.VarBinary:
                case ColumnKind.Xml:
                    byte[] data = isNull ? null : v is byte[] raw ? raw : Encoding.Unicode.GetBytes(Convert.ToString(v));
                    if (c.Max || c.Kind == ColumnKind.Xml) Plp(data);
                    else if (data == null) U16(0xFFFF);
                    else { U16(data.Length); Bytes(data); }
                    break;
            }
        }
    }

    private void Plp(byte[] data)
    {
        if (data == null) { I64(-1); return; }
        I64(data.Length);
        if (data.Length > 0) { I32(data.Length); Bytes(data); }
        I32(0);
    }

    private void WriteUnsigned(long value, int size)
    {
        for (int b = 0; b < size; b++) U8((byte)(value >> (8 * b)));
    }

    public static int DecimalLength(int precision) => precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17;

    private void WriteDecimal(decimal value, byte precision, byte scale)
    {
        int[] bits = decimal.GetBits(value);
        int valueScale = (bits[3] >> 16) & 0xFF;
        var magnitude = ((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0];
        if (valueScale < scale) magnitude *= BigInteger.Pow(10, scale - valueScale);
        else if (valueScale > scale) magnitude /= BigInteger.Pow(10, valueScale - scale);
        int length = DecimalLength(precision);
        U8((byte)length);
        U8(bits[3] < 0 && !magnitude.IsZero ? (byte)0 : (byte)1);
        byte[] digits = magnitude.ToByteArray(isUnsigned: true);
        for (int b = 0; b < length - 1; b++) U8(b < digits.Length ? digits[b] : (byte)0);
    }
}
