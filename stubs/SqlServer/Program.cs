// Stand-in for the ERP's SQL Server, which can't be had here (see README). It speaks TDS 7.4,
// as SQL Server does, to the site's System.Data.SqlClient, and hands each query, translated by
// Traducao, to a local PostgreSQL through Npgsql. It handles only what the site sends: SQL
// batches, sp_executesql calls and the result types that its queries read.
// Usage: dotnet SqlServer.dll <port> <PostgreSQL connection string>
using System.Net;
using System.Net.Sockets;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var fonte = NpgsqlDataSource.Create(args[1]);
        var ouvinte = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        ouvinte.Start();
        while (true)
        {
            var cliente = await ouvinte.AcceptTcpClientAsync();
            _ = Task.Run(() => new Conexao(cliente, fonte).Atende());
        }
    }
}

/// <summary>
/// One client connection: reads TDS messages and answers each one.
/// </summary>
class Conexao
{
    // Latin1_General_CI_AS
    static readonly byte[] Colacao = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly DateTime Base = new DateTime(1900, 1, 1);

    readonly TcpClient cliente;
    readonly NetworkStream rede;
    readonly NpgsqlDataSource fonte;
    int tamanhoPacote = 4096;

    public Conexao(TcpClient cliente, NpgsqlDataSource fonte)
    {
        this.cliente = cliente;
        this.rede = cliente.GetStream();
        this.fonte = fonte;
    }

    public void Atende()
    {
        try
        {
            while (LeMensagem(out int tipo, out byte[] msg))
            {
                switch (tipo)
                {
                    case 0x12: Envia(RespostaPrelogin()); break;
                    // Only the packet size at offset 8 of the login message is read, and any user,
                    // password and database is accepted. SQL Server checks the credentials and
                    // opens the requested database.
                    case 0x10: RespondeLogin(BitConverter.ToInt32(msg, 8)); break;
                    case 0x01:
                        int cabecalhos = BitConverter.ToInt32(msg, 0);
                        Envia(Executa(Encoding.Unicode.GetString(msg, cabecalhos, msg.Length - cabecalhos), null, false));
                        break;
                    case 0x03: ExecutaRpc(msg); break;
                    case 0x06: Envia(Fim(new Escritor(), 0xFD, 0x0020, 0)); break;
                    // Any other message type, such as a transaction manager request, closes the
                    // connection, whereas SQL Server answers it.
                    default: return;
                }
            }
        }
        catch (IOException) { }
        finally { cliente.Dispose(); }
    }

    bool LeMensagem(out int tipo, out byte[] msg)
    {
        var corpo = new MemoryStream();
        var cab = new byte[8];
        tipo = 0;
        msg = null;
        do
        {
            if (!LeTudo(cab))
                return false;
            tipo = cab[0];
            var dados = new byte[(cab[2] << 8 | cab[3]) - 8];
            if (!LeTudo(dados))
                return false;
            corpo.Write(dados);
        } while ((cab[1] & 0x01) == 0);
        msg = corpo.ToArray();
        return true;
    }

    bool LeTudo(byte[] buf)
    {
        for (int lidos = 0, n; lidos < buf.Length; lidos += n)
            if ((n = rede.Read(buf, lidos, buf.Length - lidos)) == 0)
                return false;
        return true;
    }

    /// <summary>Sends a tabular result (type 4), split into packets of the agreed size.</summary>
    void Envia(Escritor dados)
    {
        var bytes = dados.ToArray();
        int pos = 0;
        byte numero = 1;
        do
        {
            int n = Math.Min(tamanhoPacote - 8, bytes.Length - pos);
            int total = n + 8;
            bool ultimo = pos + n == bytes.Length;
            rede.Write(new byte[] { 0x04, (byte)(ultimo ? 1 : 0), (byte)(total >> 8), (byte)total, 0, 0, numero++, 0 });
            rede.Write(bytes, pos, n);
            pos += n;
        } while (pos < bytes.Length);
        rede.Flush();
    }

    static Escritor RespostaPrelogin()
    {
        // VERSION, ENCRYPTION (0x02: not supported, so no TLS follows), INSTOPT and MARS.
        var w = new Escritor();
        byte[][] opcoes = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[] { 0 } };
        byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
        int deslocamento = opcoes.Length * 5 + 1;
        for (int i = 0; i < opcoes.Length; i++)
        {
            w.Write(tokens[i]);
            w.Write(new[] { (byte)(deslocamento >> 8), (byte)deslocamento, (byte)0, (byte)opcoes[i].Length });
            deslocamento += opcoes[i].Length;
        }
        w.Write((byte)0xFF);
        foreach (var o in opcoes)
            w.Write(o);
        return w;
    }

    void RespondeLogin(int pacotePedido)
    {
        var w = new Escritor();
        MudaAmbiente(w, 1, BVarChar("ERP"), BVarChar("master"));
        MudaAmbiente(w, 7, new byte[] { 5 }.Concat(Colacao).ToArray(), new byte[] { 0 });
        MudaAmbiente(w, 2, BVarChar("us_english"), BVarChar(""));
        MudaAmbiente(w, 4, BVarChar(pacotePedido.ToString()), BVarChar(tamanhoPacote.ToString()));
        var nome = BVarChar("SQL Server stand-in");
        w.Write((byte)0xAD);
        w.Write((ushort)(1 + 4 + nome.Length + 4));
        w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        w.Write(nome);
        w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        Fim(w, 0xFD, 0, 0);
        // The new size applies from the next message on.
        Envia(w);
        tamanhoPacote = pacotePedido;
    }

    static void MudaAmbiente(Escritor w, byte tipo, byte[] novo, byte[] antigo)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(1 + novo.Length + antigo.Length));
        w.Write(tipo);
        w.Write(novo);
        w.Write(antigo);
    }

    static byte[] BVarChar(string s)
    {
        return new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();
    }

    static Escritor Fim(Escritor w, byte token, ushort estado, long linhas)
    {
        w.Write(token);
        w.Write(estado);
        w.Write((ushort)0xC1);
        w.Write(linhas);
        return w;
    }

    /// <summary>
    /// An RPC request: sp_executesql (proc id 10) with the statement, the declarations and then
    /// each parameter's value.
    /// </summary>
    void ExecutaRpc(byte[] msg)
    {
        var r = new BinaryReader(new MemoryStream(msg), Encoding.Unicode);
        r.BaseStream.Position = r.ReadInt32();
        ushort nomeProc = r.ReadUInt16();
        if (nomeProc != 0xFFFF || r.ReadUInt16() != 10)
            throw new IOException("Only sp_executesql is supported");
        r.ReadUInt16();
        string sql = null;
        var parametros = new List<NpgsqlParameter>();
        for (int i = 0; r.BaseStream.Position < msg.Length; i++)
        {
            string nome = new string(r.ReadChars(r.ReadByte()));
            r.ReadByte();
            var (valor, tipo) = LeValor(r);
            if (i == 0)
                sql = (string)valor;
            else if (i > 1)
                parametros.Add(new NpgsqlParameter(nome.TrimStart('@'), tipo) { Value = valor ?? DBNull.Value });
        }
        Envia(Executa(sql, parametros, true));
    }

    static (object, NpgsqlDbType) LeValor(BinaryReader r)
    {
        byte tipo = r.ReadByte();
        switch (tipo)
        {
            case 0xE7: // NVARCHAR
                ushort max = r.ReadUInt16();
                r.ReadBytes(5);
                if (max == 0xFFFF)
                    return (LePlp(r), NpgsqlDbType.Text);
                ushort tamanho = r.ReadUInt16();
                return (tamanho == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(tamanho)), NpgsqlDbType.Text);
            case 0x63: // NTEXT
                r.ReadInt32();
                r.ReadBytes(5);
                int longo = r.ReadInt32();
                return (longo < 0 ? null : Encoding.Unicode.GetString(r.ReadBytes(longo)), NpgsqlDbType.Text);
            case 0x6F: // DATETIMN
                r.ReadByte();
                if (r.ReadByte() == 0)
                    return (null, NpgsqlDbType.Timestamp);
                int dias = r.ReadInt32();
                uint tiques = r.ReadUInt32();
                return (Base.AddDays(dias).AddTicks((long)Math.Round(tiques * (TimeSpan.TicksPerSecond / 300.0))), NpgsqlDbType.Timestamp);
            case 0x26: // INTN
                r.ReadByte();
                switch (r.ReadByte())
                {
                    case 0: return (null, NpgsqlDbType.Integer);
                    case 1: return (r.ReadByte(), NpgsqlDbType.Smallint);
                    case 2: return (r.ReadInt16(), NpgsqlDbType.Smallint);
                    case 4: return (r.ReadInt32(), NpgsqlDbType.Integer);
                    default: return (r.ReadInt64(), NpgsqlDbType.Bigint);
                }
            default:
                throw new NotSupportedException($"TDS type 0x{tipo:X2} is not supported");
        }
    }

    static string LePlp(BinaryReader r)
    {
        if (r.ReadUInt64() == ulong.MaxValue)
            return null;
        var bytes = new MemoryStream();
        for (uint parte; (parte = r.ReadUInt32()) != 0;)
            bytes.Write(r.ReadBytes((int)parte));
        return Encoding.Unicode.GetString(bytes.ToArray());
    }

    /// <summary>
    /// Runs the translated query on PostgreSQL and writes its result; an error becomes an ERROR
    /// token, so that the client gets a SqlException.
    /// </summary>
    Escritor Executa(string tsql, List<NpgsqlParameter> parametros, bool rpc)
    {
        var w = new Escritor();
        try
        {
            // Each batch or RPC opens its own PostgreSQL connection, so temporary tables, session
            // settings and transactions don't carry over to the next request on the same client
            // connection, unlike a SQL Server session.
            using var conexao = fonte.OpenConnection();
            using var cmd = new NpgsqlCommand(Traducao.Traduz(tsql), conexao);
            if (parametros != null)
                cmd.Parameters.AddRange(parametros.ToArray());
            using var leitor = cmd.ExecuteReader();
            long linhas = 0;
            if (leitor.FieldCount > 0)
            {
                EscreveColunas(w, leitor);
                for (; leitor.Read(); linhas++)
                    EscreveLinha(w, leitor);
            }
            Fim(w, rpc ? (byte)0xFF : (byte)0xFD, 0x0010, linhas);
        }
        catch (Exception e)
        {
            w = new Escritor();
            var texto = e.Message;
            var servidor = BVarChar("stand-in");
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + texto.Length * 2 + servidor.Length + 1 + 4));
            w.Write(50000);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)texto.Length);
            w.Write(Encoding.Unicode.GetBytes(texto));
            w.Write(servidor);
            w.Write((byte)0);
            w.Write(1);
            return Fim(w, 0xFD, 0x0002, 0);
        }
        if (rpc)
        {
            w.Write((byte)0x79);
            w.Write(0);
            Fim(w, 0xFE, 0, 0);
        }
        return w;
    }

    static void EscreveColunas(Escritor w, NpgsqlDataReader leitor)
    {
        w.Write((byte)0x81);
        w.Write((ushort)leitor.FieldCount);
        for (int i = 0; i < leitor.FieldCount; i++)
        {
            w.Write(0);
            w.Write((ushort)0x0001);
            var tipo = leitor.GetFieldType(i);
            // Columns that are not 16-, 32- or 64-bit integers or timestamps go out as
            // nvarchar(max) text. Booleans, decimals and the like reach the client as strings,
            // where SQL Server sends their own types.
            if (TamanhoInteiro(tipo) is int n and > 0)
                w.Write(new byte[] { 0x26, (byte)n });
            else if (tipo == typeof(DateTime))
                w.Write(new byte[] { 0x6F, 8 });
            else
            {
                w.Write(new byte[] { 0xE7, 0xFF, 0xFF });
                w.Write(Colacao);
            }
            // Column names are sent upper-cased, while SQL Server keeps them as the query wrote
            // them.
            w.Write(BVarChar(leitor.GetName(i).ToUpperInvariant()));
        }
    }

    static int TamanhoInteiro(Type tipo)
    {
        return tipo == typeof(short) ? 2 : tipo == typeof(int) ? 4 : tipo == typeof(long) ? 8 : 0;
    }

    static void EscreveLinha(Escritor w, NpgsqlDataReader leitor)
    {
        w.Write((byte)0xD1);
        for (int i = 0; i < leitor.FieldCount; i++)
        {
            var tipo = leitor.GetFieldType(i);
            object valor = leitor.IsDBNull(i) ? null : leitor.GetValue(i);
            if (TamanhoInteiro(tipo) is int n and > 0)
            {
                w.Write((byte)(valor == null ? 0 : n));
                if (valor != null)
                    w.Write(BitConverter.GetBytes(Convert.ToInt64(valor)), 0, n);
            }
            else if (tipo == typeof(DateTime))
            {
                w.Write((byte)(valor == null ? 0 : 8));
                if (valor is DateTime data)
                {
                    w.Write((data.Date - Base).Days);
                    w.Write((uint)Math.Round(data.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0)));
                }
            }
            else if (valor == null)
                w.Write(ulong.MaxValue);
            else
            {
                // Text as PLP: total length, one chunk and the terminator.
                var bytes = Encoding.Unicode.GetBytes(Convert.ToString(valor, System.Globalization.CultureInfo.InvariantCulture));
                w.Write((ulong)bytes.Length);
                if (bytes.Length > 0)
                {
                    w.Write(bytes.Length);
                    w.Write(bytes);
                }
                w.Write(0);
            }
        }
    }
}

/// <summary>Little-endian writer over a growing buffer.</summary>
class Escritor : BinaryWriter
{
    public Escritor() : base(new MemoryStream()) { }

    public byte[] ToArray() => ((MemoryStream)BaseStream).ToArray();
}
