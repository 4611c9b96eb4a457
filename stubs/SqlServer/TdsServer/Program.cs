// Stand-in for the business system's SQL Server: a small TDS 7.4 server (with MARS over SMP) that
// speaks as much of the protocol as Mono's System.Data.SqlClient uses here and hands the work to
// PostgreSQL through Npgsql. LOGIN7's user, password and database open the PostgreSQL connection,
// so PostgreSQL checks them; a SQL batch runs unchanged; an RPC "schema.Name" with @parameters
// runs as SELECT * FROM schema.Name(parameter => value, ...). Not project code.
// Usage: TdsServer PORT [NPGSQL-CONNECTION-STRING]
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

static class Program
{
    static void Main(string[] args)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        int port = int.Parse(args[0]);
        string pg = args.Length > 1 ? args[1] : "Host=127.0.0.1;Port=5432";
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("TDS stand-in listening on 127.0.0.1:" + port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new TdsConnection(client, pg).Run()) { IsBackground = true }.Start();
        }
    }
}

class Param
{
    public string Name = "";
    public bool Output;
    public byte Type;
    public int MaxLen;
    public string? Value;
    public object? Result;
}

class TdsConnection
{
    const int PacketSize = 4096;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly Regex Identifier = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)*$");

    readonly TcpClient client;
    readonly Stream stream;
    readonly string pgBase;
    NpgsqlConnection? pg;
    bool marsAgreed;
    readonly Dictionary<ushort, Session> sessions = new Dictionary<ushort, Session>();

    class Session
    {
        public uint SendSeq, RecvSeq;
        public List<byte> Buffer = new List<byte>();
        public List<byte> Message = new List<byte>();
    }

    public TdsConnection(TcpClient client, string pgBase)
    {
        this.client = client;
        stream = client.GetStream();
        this.pgBase = pgBase;
    }

    public void Run()
    {
        var raw = new Session();
        try
        {
            while (true)
            {
                byte[] first = ReadExactly(1);
                if (first[0] == 0x53 && marsAgreed)
                {
                    byte[] h = ReadExactly(15);
                    byte flags = h[0];
                    ushort sid = BitConverter.ToUInt16(h, 1);
                    int length = BitConverter.ToInt32(h, 3);
                    uint seq = BitConverter.ToUInt32(h, 7);
                    byte[] payload = ReadExactly(length - 16);
                    if (flags == 0x01) sessions[sid] = new Session();
                    else if (flags == 0x04) sessions.Remove(sid);
                    else if (flags == 0x08 && sessions.TryGetValue(sid, out Session? s))
                    {
                        s.RecvSeq = seq;
                        s.Buffer.AddRange(payload);
                        if (!Receive(s, sid)) SendSmp(0x02, sid, s, null);
                    }
                }
                else
                {
                    byte[] h = ReadExactly(7);
                    int length = (h[1] << 8) | h[2];
                    raw.Buffer.AddRange(first);
                    raw.Buffer.AddRange(h);
                    raw.Buffer.AddRange(ReadExactly(length - 8));
                    Receive(raw, null);
                }
            }
        }
        catch (Exception ex) when (ex is EndOfStreamException || ex is IOException || ex is ObjectDisposedException)
        {
        }
        finally
        {
            pg?.Dispose();
            client.Close();
        }
    }

    byte[] ReadExactly(int n)
    {
        byte[] b = new byte[n];
        stream.ReadExactly(b, 0, n);
        return b;
    }

    /// <summary>Takes whole TDS packets from the session's buffer; answers a message at its last packet.</summary>
    bool Receive(Session s, ushort? sid)
    {
        bool answered = false;
        while (s.Buffer.Count >= 8)
        {
            int length = (s.Buffer[2] << 8) | s.Buffer[3];
            if (s.Buffer.Count < length) break;
            byte type = s.Buffer[0];
            bool last = (s.Buffer[1] & 0x01) != 0;
            s.Message.AddRange(s.Buffer.GetRange(8, length - 8));
            s.Buffer.RemoveRange(0, length);
            if (!last) continue;
            byte[] data = s.Message.ToArray();
            s.Message.Clear();
            byte[] reply = Handle(type, data);
            int packetId = 1;
            for (int i = 0; i == 0 || i < reply.Length; i += PacketSize - 8)
            {
                int n = Math.Min(PacketSize - 8, reply.Length - i);
                byte[] p = new byte[n + 8];
                p[0] = 0x04;
                p[1] = (byte)(i + n >= reply.Length ? 1 : 0);
                p[2] = (byte)((n + 8) >> 8);
                p[3] = (byte)(n + 8);
                p[6] = (byte)packetId++;
                Array.Copy(reply, i, p, 8, n);
                if (sid.HasValue) SendSmp(0x08, sid.Value, s, p);
                else stream.Write(p, 0, p.Length);
            }
            stream.Flush();
            answered = true;
            if (type == 0x10 && pg == null) throw new EndOfStreamException();
        }
        return answered;
    }

    void SendSmp(byte flags, ushort sid, Session s, byte[]? data)
    {
        if (data != null) s.SendSeq++;
        var w = new BinaryWriter(new MemoryStream());
        w.Write((byte)0x53);
        w.Write(flags);
        w.Write(sid);
        w.Write(16 + (data?.Length ?? 0));
        w.Write(s.SendSeq);
        w.Write(s.RecvSeq + 4);
        if (data != null) w.Write(data);
        byte[] bytes = ((MemoryStream)w.BaseStream).ToArray();
        stream.Write(bytes, 0, bytes.Length);
        stream.Flush();
    }

    byte[] Handle(byte type, byte[] data)
    {
        var w = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
        switch (type)
        {
            case 0x12: PreLogin(w, data); break;
            case 0x10: Login(w, data); break;
            case 0x01: Run(w, data, Batch, 0xFD); break;
            case 0x03: Run(w, data, Rpc, 0xFE); break;
            // An attention is only acknowledged: messages are handled one at a time on this
            // thread, so the request it targets has already finished, whereas SQL Server cancels a
            // request that is still running.
            case 0x06: Done(w, 0xFD, 0x20, 0); break;
            default: Done(w, 0xFD, 0, 0); break;
        }
        return ((MemoryStream)w.BaseStream).ToArray();
    }

    void PreLogin(BinaryWriter w, byte[] data)
    {
        byte mars = 0;
        for (int i = 0; data[i] != 0xFF; i += 5)
        {
            if (data[i] == 0x04) mars = data[(data[i + 1] << 8) | data[i + 2]];
        }
        marsAgreed = mars == 1;
        // The pre-login reply answers encryption as not supported, so the login and every later
        // packet travel unencrypted, unlike SQL Server, which can agree to TLS; the MARS byte
        // echoes what the client asked for.
        var options = new (byte, byte[])[] { (0, new byte[] { 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00 }), (1, new byte[] { 0x02 }), (2, new byte[] { 0x00 }), (3, new byte[0]), (4, new[] { mars }) };
        int offset = options.Length * 5 + 1;
        foreach (var (token, value) in options)
        {
            w.Write(token);
            w.Write((byte)(offset >> 8));
            w.Write((byte)offset);
            w.Write((byte)0);
            w.Write((byte)value.Length);
            offset += value.Length;
        }
        w.Write((byte)0xFF);
        foreach (var (_, value) in options) w.Write(value);
    }

    void Login(BinaryWriter w, byte[] data)
    {
        string Field(int at) => Encoding.Unicode.GetString(data, BitConverter.ToUInt16(data, at), BitConverter.ToUInt16(data, at + 2) * 2);
        string user = Field(40);
        string database = Field(68);
        byte[] scrambled = new byte[BitConverter.ToUInt16(data, 46) * 2];
        Array.Copy(data, BitConverter.ToUInt16(data, 44), scrambled, 0, scrambled.Length);
        for (int i = 0; i < scrambled.Length; i++)
        {
            int b = scrambled[i] ^ 0xA5;
            scrambled[i] = (byte)(((b << 4) | (b >> 4)) & 0xFF);
        }
        var csb = new NpgsqlConnectionStringBuilder(pgBase) { Username = user, Password = Encoding.Unicode.GetString(scrambled), Database = database };
        try
        {
            var connection = new NpgsqlConnection(csb.ConnectionString);
            connection.Open();
            pg = connection;
        }
        catch (Exception)
        {
            // Any failure to open the PostgreSQL connection, an unreachable PostgreSQL server
            // included, is reported as SQL Server's login-failed error 18456, not only wrong
            // credentials.
            Error(w, 18456, 14, "Login failed for user '" + user + "'.");
            Done(w, 0xFD, 0x02, 0);
            return;
        }
        EnvChange(w, 1, BVarChar(database), BVarChar("master"));
        EnvChange(w, 7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
        EnvChange(w, 4, BVarChar(PacketSize.ToString()), BVarChar(PacketSize.ToString()));
        byte[] ack = new byte[] { 1, 0x74, 0x00, 0x00, 0x04 }.Concat(BVarChar("Stand-in")).Concat(new byte[] { 15, 0, 0, 0 }).ToArray();
        w.Write((byte)0xAD);
        w.Write((ushort)ack.Length);
        w.Write(ack);
        Done(w, 0xFD, 0, 0);
    }

    /// <summary>Runs a request; a failure replaces whatever it wrote with ERROR and DONE with the error bit.</summary>
    void Run(BinaryWriter w, byte[] data, Action<BinaryWriter, byte[]> request, byte doneToken)
    {
        var body = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
        try
        {
            request(body, data);
            w.Write(((MemoryStream)body.BaseStream).ToArray());
        }
        catch (Exception ex) when (ex is NpgsqlException || ex is InvalidDataException || ex is InvalidOperationException)
        {
            // Every failed request is reported as error 50000 with severity 16 and PostgreSQL's
            // message text, unlike SQL Server, whose error numbers tell the errors apart.
            Error(w, 50000, 16, ex is PostgresException pe ? pe.MessageText : ex.Message);
            Done(w, doneToken, 0x02, 0);
        }
    }

    void Batch(BinaryWriter w, byte[] data)
    {
        int headers = BitConverter.ToInt32(data, 0);
        string sql = Encoding.Unicode.GetString(data, headers, data.Length - headers);
        using var cmd = new NpgsqlCommand(sql, pg);
        using var reader = cmd.ExecuteReader();
        bool any = false, more = true;
        while (more)
        {
            if (reader.FieldCount > 0)
            {
                long rows = WriteResult(w, reader);
                more = reader.NextResult();
                Done(w, 0xFD, (ushort)(0x10 | (more ? 1 : 0)), rows);
                any = true;
            }
            else more = reader.NextResult();
        }
        if (!any) Done(w, 0xFD, 0x10, Math.Max(0, reader.RecordsAffected));
    }

    void Rpc(BinaryWriter w, byte[] data)
    {
        int pos = BitConverter.ToInt32(data, 0);
        int nameLength = BitConverter.ToUInt16(data, pos);
        string name = nameLength == 0xFFFF ? "#" + BitConverter.ToUInt16(data, pos + 2) : Encoding.Unicode.GetString(data, pos + 2, nameLength * 2);
        pos += nameLength == 0xFFFF ? 6 : 2 + nameLength * 2 + 2;
        var parameters = new List<Param>();
        while (pos < data.Length && data[pos] != 0x80 && data[pos] != 0xFF && data[pos] != 0xFE)
        {
            parameters.Add(ReadParam(data, ref pos));
        }
        if (name == "#10")
        {
            ExecuteSql(w, parameters);
            return;
        }
        if (!Identifier.IsMatch(name) || parameters.Any(p => !Identifier.IsMatch(p.Name)))
        {
            throw new InvalidDataException("Not a procedure or parameter name: " + name);
        }
        var inputs = parameters.Where(p => !(p.Output && p.Value == null)).ToList();
        var outputs = parameters.Where(p => p.Output).ToList();
        string sql = "SELECT * FROM " + name + "(" + string.Join(", ", inputs.Select((p, i) => p.Name + " => $" + (i + 1))) + ")";
        using (var cmd = new NpgsqlCommand(sql, pg))
        {
            foreach (Param p in inputs)
            {
                // Values go to PostgreSQL as untyped text, leaving it to infer each type from the
                // function's arguments, whereas SQL Server binds each value in the type the client
                // declared.
                cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Unknown, Value = (object?)p.Value ?? DBNull.Value });
            }
            using var reader = cmd.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0 || reader.GetDataTypeName(0) == "void")
                {
                    while (reader.Read()) { }
                }
                else if (outputs.Count > 0 && Enumerable.Range(0, reader.FieldCount).All(i => outputs.Any(p => p.Name.Equals(reader.GetName(i), StringComparison.OrdinalIgnoreCase))))
                {
                    // This branch is reached only when every column name matches an output
                    // parameter, and only its first row fills the outputs; such a result is not
                    // sent as rows, whereas SQL Server returns outputs in their own tokens and
                    // never takes them from a result set.
                    if (reader.Read())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            outputs.First(p => p.Name.Equals(reader.GetName(i), StringComparison.OrdinalIgnoreCase)).Result = reader.GetValue(i);
                        }
                    }
                    while (reader.Read()) { }
                }
                else
                {
                    long rows = WriteResult(w, reader);
                    Done(w, 0xFF, 0x11, rows);
                }
            }
            while (reader.NextResult());
        }
        // The return status is always 0, unlike SQL Server, which sends the procedure's RETURN
        // value.
        w.Write((byte)0x79);
        w.Write(0);
        foreach (Param p in outputs) ReturnValue(w, (ushort)parameters.IndexOf(p), p);
        Done(w, 0xFE, 0, 0);
    }

    /// <summary>sp_executesql (procedure id 10): the statement runs with its @names bound to the values that follow.</summary>
    void ExecuteSql(BinaryWriter w, List<Param> parameters)
    {
        var values = parameters.Skip(2).ToList();
        string sql = Regex.Replace(parameters[0].Value ?? "", @"@(\w+)", m => "$" + (values.FindIndex(p => p.Name.Equals(m.Groups[1].Value, StringComparison.OrdinalIgnoreCase)) + 1));
        using (var cmd = new NpgsqlCommand(sql, pg))
        {
            foreach (Param p in values)
            {
                cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Unknown, Value = (object?)p.Value ?? DBNull.Value });
            }
            using var reader = cmd.ExecuteReader();
            do
            {
                if (reader.FieldCount > 0) Done(w, 0xFF, 0x11, WriteResult(w, reader));
            }
            while (reader.NextResult());
            if (reader.RecordsAffected >= 0) Done(w, 0xFF, 0x11, reader.RecordsAffected);
        }
        w.Write((byte)0x79);
        w.Write(0);
        Done(w, 0xFE, 0, 0);
    }

    static Param ReadParam(byte[] d, ref int pos)
    {
        var p = new Param();
        int nameLength = d[pos++];
        p.Name = Encoding.Unicode.GetString(d, pos, nameLength * 2).TrimStart('@');
        pos += nameLength * 2;
        p.Output = (d[pos++] & 0x01) != 0;
        p.Type = d[pos++];
        byte[]? value;
        int scale = 0;
        Encoding text = Encoding.Unicode;
        switch (p.Type)
        {
            case 0x26: case 0x68: case 0x6F: case 0x6D:
                p.MaxLen = d[pos++];
                value = Take(d, ref pos, d[pos++]);
                if (value?.Length == 0) value = null;
                break;
            case 0x6A: case 0x6C:
                p.MaxLen = d[pos++];
                pos++;
                scale = d[pos++];
                value = Take(d, ref pos, d[pos++]);
                if (value?.Length == 0) value = null;
                break;
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                p.MaxLen = BitConverter.ToUInt16(d, pos);
                pos += 7;
                // VARCHAR and TEXT parameters are decoded as code page 1252 whatever collation the
                // client sent, whereas SQL Server uses the collation's code page.
                if (p.Type == 0xA7 || p.Type == 0xAF) text = Encoding.GetEncoding(1252);
                if (p.MaxLen == 0xFFFF) value = ReadPlp(d, ref pos);
                else
                {
                    int n = BitConverter.ToUInt16(d, pos);
                    pos += 2;
                    value = n == 0xFFFF ? null : Take(d, ref pos, n);
                }
                break;
            case 0x23: case 0x63:
                p.MaxLen = BitConverter.ToInt32(d, pos);
                pos += 9;
                if (p.Type == 0x23) text = Encoding.GetEncoding(1252);
                uint length = BitConverter.ToUInt32(d, pos);
                pos += 4;
                value = length == 0xFFFFFFFF ? null : Take(d, ref pos, (int)length);
                break;
            default:
                // Parameter types outside the handful above, such as uniqueidentifier, binary or
                // the newer date types, are refused with an error, all of which SQL Server
                // accepts.
                throw new InvalidDataException("Parameter type 0x" + p.Type.ToString("X2") + " is not supported.");
        }
        if (value == null) return p;
        switch (p.Type)
        {
            case 0x26:
                p.Value = (value.Length == 1 ? value[0] : value.Length == 2 ? BitConverter.ToInt16(value, 0) : value.Length == 4 ? BitConverter.ToInt32(value, 0) : BitConverter.ToInt64(value, 0)).ToString(CultureInfo.InvariantCulture);
                break;
            case 0x68:
                p.Value = value[0] != 0 ? "true" : "false";
                break;
            case 0x6F:
                DateTime date = new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(value, 0));
                date = date.AddMilliseconds(Math.Round(BitConverter.ToUInt32(value, 4) * 10 / 3.0));
                p.Value = date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                break;
            case 0x6D:
                p.Value = (value.Length == 4 ? BitConverter.ToSingle(value, 0) : BitConverter.ToDouble(value, 0)).ToString("R", CultureInfo.InvariantCulture);
                break;
            case 0x6A: case 0x6C:
                string digits = new BigInteger(value.AsSpan(1), isUnsigned: true).ToString().PadLeft(scale + 1, '0');
                p.Value = (value[0] == 1 ? "" : "-") + (scale > 0 ? digits.Insert(digits.Length - scale, ".") : digits);
                break;
            default:
                p.Value = text.GetString(value);
                break;
        }
        return p;
    }

    static byte[]? Take(byte[] d, ref int pos, int n)
    {
        byte[] b = new byte[n];
        Array.Copy(d, pos, b, 0, n);
        pos += n;
        return b;
    }

    static byte[]? ReadPlp(byte[] d, ref int pos)
    {
        ulong total = BitConverter.ToUInt64(d, pos);
        pos += 8;
        if (total == ulong.MaxValue) return null;
        var bytes = new List<byte>();
        for (int n = BitConverter.ToInt32(d, pos); n != 0; n = BitConverter.ToInt32(d, pos))
        {
            bytes.AddRange(Take(d, ref pos, n + 4)!.Skip(4));
        }
        pos += 4;
        return bytes.ToArray();
    }

    /// <summary>COLMETADATA with every column as NVARCHAR(MAX), then a ROW per row; returns the row count.</summary>
    static long WriteResult(BinaryWriter w, NpgsqlDataReader reader)
    {
        w.Write((byte)0x81);
        w.Write((ushort)reader.FieldCount);
        for (int i = 0; i < reader.FieldCount; i++)
        {
            w.Write(0);
            w.Write((ushort)0x0001);
            w.Write((byte)0xE7);
            w.Write((ushort)0xFFFF);
            w.Write(Collation);
            w.Write(BVarChar(reader.GetName(i)));
        }
        long rows = 0;
        while (reader.Read())
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                // Values reach the client as text, so a DataTable filled from here has only string
                // columns and an integer 5 arrives as "5", where SQL Server would send a typed
                // column.
                string? value = AsText(reader.GetValue(i));
                if (value == null)
                {
                    w.Write(ulong.MaxValue);
                    continue;
                }
                byte[] bytes = Encoding.Unicode.GetBytes(value);
                w.Write((ulong)bytes.Length);
                if (bytes.Length > 0)
                {
                    w.Write(bytes.Length);
                    w.Write(bytes);
                }
                w.Write(0);
            }
            rows++;
        }
        return rows;
    }

    static string? AsText(object value)
    {
        if (value is DBNull) return null;
        if (value is DateTime d) return d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>An output parameter's value, in the type the client declared for it.</summary>
    static void ReturnValue(BinaryWriter w, ushort ordinal, Param p)
    {
        w.Write((byte)0xAC);
        w.Write(ordinal);
        w.Write(BVarChar("@" + p.Name));
        w.Write((byte)0x01);
        w.Write(0);
        w.Write((ushort)0);
        object? result = p.Result is DBNull ? null : p.Result;
        if (p.Type == 0x26)
        {
            w.Write((byte)0x26);
            w.Write((byte)p.MaxLen);
            if (result == null) { w.Write((byte)0); return; }
            long v = Convert.ToInt64(result, CultureInfo.InvariantCulture);
            w.Write((byte)p.MaxLen);
            if (p.MaxLen == 1) w.Write((byte)v);
            else if (p.MaxLen == 2) w.Write((short)v);
            else if (p.MaxLen == 4) w.Write((int)v);
            else w.Write(v);
            return;
        }
        // Only integer outputs keep their declared type; any other output comes back as
        // NVARCHAR(4000) text cut to 4000 characters, unlike SQL Server, which returns the type
        // the client declared.
        w.Write((byte)0xE7);
        w.Write((ushort)8000);
        w.Write(Collation);
        string? text = result == null ? null : AsText(result);
        if (text == null) { w.Write((ushort)0xFFFF); return; }
        byte[] bytes = Encoding.Unicode.GetBytes(text.Length > 4000 ? text.Substring(0, 4000) : text);
        w.Write((ushort)bytes.Length);
        w.Write(bytes);
    }

    static byte[] BVarChar(string s) => new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();

    static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(1 + newValue.Length + oldValue.Length));
        w.Write(type);
        w.Write(newValue);
        w.Write(oldValue);
    }

    static void Error(BinaryWriter w, int number, byte severity, string message)
    {
        byte[] text = Encoding.Unicode.GetBytes(message);
        byte[] server = BVarChar("Stand-in");
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + server.Length + 1 + 4));
        w.Write(number);
        w.Write((byte)1);
        w.Write(severity);
        w.Write((ushort)message.Length);
        w.Write(text);
        w.Write(server);
        w.Write((byte)0);
        w.Write(0);
    }

    static void Done(BinaryWriter w, byte token, ushort status, long rows)
    {
        w.Write(token);
        w.Write(status);
        w.Write((ushort)0);
        w.Write(rows);
    }
}
