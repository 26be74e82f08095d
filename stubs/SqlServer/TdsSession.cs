// Stand-in for SQL Server: one client connection speaking TDS 7.4 (PRELOGIN, LOGIN7, RPC, SQL batch, attention) over a socket.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Arcane.Stubs.SqlServer
{
    internal sealed class TdsSession
    {
        private const byte DoneToken = 0xFD, DoneProcToken = 0xFE, DoneInProcToken = 0xFF;
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        private const string ServerName = "SQL Server stand-in";

        /// <summary>SQL_Latin1_General_CP1_CI_AS, sent at login and with every string column.</summary>
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime BaseDate = new DateTime(1900, 1, 1);

        /// <summary>TDS type and size of the fixed-size types, sent as their nullable variants INTN, BITN and DATETIMN.</summary>
        private static readonly Dictionary<string, byte[]> FixedTypes = new Dictionary<string, byte[]>
        {
            { "bigint", new byte[] { 0x26, 8 } }, { "int", new byte[] { 0x26, 4 } }, { "smallint", new byte[] { 0x26, 2 } },
            { "tinyint", new byte[] { 0x26, 1 } }, { "bit", new byte[] { 0x68, 1 } }, { "datetime", new byte[] { 0x6F, 8 } },
        };

        private readonly Stream Stream;
        private readonly Catalog Catalog;
        private Database Database;
        private int PacketSize = 4096;

        private sealed class Parameter
        {
            public string Name;
            public bool IsOutput;
            public Column Type;
            public object Value;
        }

        public TdsSession(Stream Stream, Catalog Catalog)
        {
            this.Stream = Stream;
            this.Catalog = Catalog;
        }

        /// <summary>Answers requests until the client disconnects. The reset-connection bit of a request needs no action: no session state is kept.</summary>
        public void Run()
        {
            byte Type;
            byte[] Message;
            while (ReadMessage(out Type, out Message))
            {
                var W = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                try
                {
                    switch (Type)
                    {
                        case 0x12: WritePreLogin(W); break;
                        case 0x10: Login(Message, W); break;
                        case 0x03: Rpc(new BinaryReader(new MemoryStream(Message), Encoding.Unicode), W); break;
                        case 0x01:
                            // A SQL batch: ALL_HEADERS, then the text.
                            var HeadersLength = BitConverter.ToInt32(Message, 0);
                            WriteOutcome(W, Execute(Encoding.Unicode.GetString(Message, HeadersLength, Message.Length - HeadersLength), null, null), null, DoneToken);
                            break;
                        case 0x06: WriteDone(W, DoneToken, DoneAttention, 0); break;
                        default: throw new SqlFailure(4002, string.Format("The SQL Server stand-in does not handle TDS packets of type 0x{0:X2}.", Type));
                    }
                }
                catch (Exception E)
                {
                    W.BaseStream.SetLength(0);
                    WriteError(W, E as SqlFailure ?? new SqlFailure(50000, E.Message));
                    WriteDone(W, Type == 0x03 ? DoneProcToken : DoneToken, DoneError, 0);
                }
                Send(((MemoryStream)W.BaseStream).ToArray());
            }
        }

        /// <summary>Answers version 15.0, encryption not supported, no instance, MARS off.</summary>
        private static void WritePreLogin(BinaryWriter W)
        {
            W.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 });
        }

        /// <summary>LOGIN7: the database name picks the catalog; user name and password are not checked.</summary>
        private void Login(byte[] Message, BinaryWriter W)
        {
            var Name = Encoding.Unicode.GetString(Message, BitConverter.ToUInt16(Message, 68), BitConverter.ToUInt16(Message, 70) * 2);
            if (!Catalog.Databases.TryGetValue(Name, out Database))
                throw new SqlFailure(4060, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", Name));
            // Only database, collation and packet size changes are sent, with no language
            // ENVCHANGE and no INFO messages about the changed context, which SQL Server sends at
            // login.
            WriteEnvChange(W, 1, Database.Name, "master");
            W.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
            W.Write(Collation);
            W.Write((byte)0);
            W.Write((byte)0xAD);
            W.Write((ushort)(10 + ServerName.Length * 2));
            W.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
            WriteBVarChar(W, ServerName);
            W.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            var Size = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(Message, 8)));
            WriteEnvChange(W, 4, Size.ToString(), PacketSize.ToString());
            WriteDone(W, DoneToken, 0, 0);
            PacketSize = Size;
        }

        /// <summary>An RPC: a stored procedure by name, or sp_executesql (by name or ID 10) with statement, declarations and values.</summary>
        private void Rpc(BinaryReader R, BinaryWriter W)
        {
            R.BaseStream.Position = R.ReadInt32();
            var NameLength = R.ReadUInt16();
            // Of the special procedure IDs only 10 is recognised, and any other becomes "?" and
            // fails as an unknown procedure, where SQL Server also runs sp_prepare, sp_execute and
            // the rest.
            var Name = NameLength == 0xFFFF ? (R.ReadUInt16() == 10 ? "sp_executesql" : "?") : new string(R.ReadChars(NameLength));
            R.ReadUInt16();
            var Parameters = new List<Parameter>();
            while (R.BaseStream.Position < R.BaseStream.Length)
                Parameters.Add(ReadParameter(R));
            var Values = Parameters.Where(P => P.Name.Length > 0).ToDictionary(P => P.Name, P => P.Value, StringComparer.OrdinalIgnoreCase);
            var IsStatement = string.Equals(Name, "sp_executesql", StringComparison.OrdinalIgnoreCase);
            WriteOutcome(W, Execute(IsStatement && Parameters.Count > 0 ? Parameters[0].Value as string : null, IsStatement ? null : Name, Values), Parameters, DoneProcToken);
        }

        private Outcome Execute(string Text, string Procedure, Dictionary<string, object> Values)
        {
            lock (Catalog.Locker)
                return Procedure != null ? Procedures.Call(Database, Procedure, Values) : Procedures.Query(Database, Text, Values ?? new Dictionary<string, object>());
        }

        /// <summary>Reads name, status, TYPE_INFO and value of one parameter (INTN, BITN, DATETIMN, NVARCHAR, BIGVARBINARY).</summary>
        private static Parameter ReadParameter(BinaryReader R)
        {
            var P = new Parameter { Name = new string(R.ReadChars(R.ReadByte())) };
            P.IsOutput = (R.ReadByte() & 0x01) != 0;
            var TypeCode = R.ReadByte();
            var C = P.Type = new Column { Name = P.Name };
            switch (TypeCode)
            {
                case 0xE7: C.Length = R.ReadUInt16() / 2; C.Type = "nvarchar"; R.ReadBytes(5); break;
                case 0xA5: C.Length = R.ReadUInt16(); C.Type = "varbinary"; break;
                default:
                    var Size = R.ReadByte();
                    C.Type = FixedTypes.FirstOrDefault(T => T.Value[0] == TypeCode && T.Value[1] == Size).Key;
                    break;
            }
            // Types other than the five listed are refused here, and so are nvarchar(max) and
            // varbinary(max), whose 0xFFFF length gives more than 8000, though SQL Server accepts
            // them.
            if (C.Type == null || C.Length > 8000)
                throw new SqlFailure(8016, string.Format("The SQL Server stand-in does not take parameter {0} of TDS type 0x{1:X2}.", P.Name, TypeCode));
            if (C.Type == "nvarchar" || C.Type == "varbinary")
            {
                var Length = R.ReadUInt16();
                var Bytes = Length == 0xFFFF ? null : R.ReadBytes(Length);
                P.Value = Bytes == null || C.Type == "varbinary" ? (object)Bytes : Encoding.Unicode.GetString(Bytes);
                return P;
            }
            var Data = R.ReadBytes(R.ReadByte());
            if (Data.Length == 0)
                return P;
            switch (C.Type)
            {
                case "bigint": P.Value = BitConverter.ToInt64(Data, 0); break;
                case "int": P.Value = BitConverter.ToInt32(Data, 0); break;
                case "smallint": P.Value = BitConverter.ToInt16(Data, 0); break;
                case "tinyint": P.Value = Data[0]; break;
                case "bit": P.Value = Data[0] != 0; break;
                default: P.Value = BaseDate.AddDays(BitConverter.ToInt32(Data, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(Data, 4) / 0.3)); break;
            }
            return P;
        }

        /// <summary>Each result set (COLMETADATA, ROW..., DONE with its count), then for an RPC the RETURNSTATUS and the output parameters as RETURNVALUE.</summary>
        private static void WriteOutcome(BinaryWriter W, Outcome Result, List<Parameter> Parameters, byte Done)
        {
            foreach (var Set in Result.Sets)
            {
                W.Write((byte)0x81);
                W.Write((ushort)Set.Columns.Count);
                foreach (var C in Set.Columns)
                {
                    WriteTypeInfo(W, C);
                    WriteBVarChar(W, C.Name);
                }
                foreach (var Row in Set.Rows)
                {
                    W.Write((byte)0xD1);
                    for (int i = 0; i < Set.Columns.Count; i++)
                        WriteValue(W, Set.Columns[i], Row[i]);
                }
                WriteDone(W, Parameters == null ? DoneToken : DoneInProcToken, (ushort)(DoneMore | DoneCount), Set.Rows.Count);
            }
            if (Parameters != null)
            {
                W.Write((byte)0x79);
                W.Write(0);
                for (int i = 0; i < Parameters.Count; i++)
                {
                    var P = Parameters[i];
                    object Value;
                    if (!P.IsOutput)
                        continue;
                    if (!Result.Outputs.TryGetValue(P.Name, out Value))
                        Value = P.Value;
                    W.Write((byte)0xAC);
                    W.Write((ushort)i);
                    WriteBVarChar(W, P.Name);
                    W.Write((byte)0x01);
                    WriteTypeInfo(W, P.Type);
                    WriteValue(W, P.Type, Catalog.Convert(P.Type, Value));
                }
            }
            WriteDone(W, Done, 0, 0);
        }

        /// <summary>User type, flags and TYPE_INFO of the nullable types INTN, BITN, DATETIMN, NVARCHAR and BIGVARBINARY.
        /// Always flagged nullable: the client reads a column not so flagged as the fixed-length type, without length prefix.</summary>
        private static void WriteTypeInfo(BinaryWriter W, Column C)
        {
            W.Write(0);
            W.Write((ushort)0x01);
            if (FixedTypes.ContainsKey(C.Type))
                W.Write(FixedTypes[C.Type]);
            else if (C.Type == "nvarchar")
            {
                W.Write((byte)0xE7);
                W.Write((ushort)(C.Length * 2));
                W.Write(Collation);
            }
            else
            {
                W.Write((byte)0xA5);
                W.Write((ushort)C.Length);
            }
        }

        private static void WriteValue(BinaryWriter W, Column C, object Value)
        {
            if (C.Type == "nvarchar" || C.Type == "varbinary")
            {
                var Bytes = Value as byte[] ?? (Value == null ? null : Encoding.Unicode.GetBytes((string)Value));
                W.Write((ushort)(Bytes == null ? 0xFFFF : Bytes.Length));
                W.Write(Bytes ?? new byte[0]);
                return;
            }
            if (Value == null)
            {
                W.Write((byte)0);
                return;
            }
            var Size = FixedTypes[C.Type][1];
            W.Write(Size);
            if (C.Type != "datetime")
            {
                // Little-endian integers: the low bytes of the 64-bit value.
                W.Write(BitConverter.GetBytes(System.Convert.ToInt64(Value)), 0, Size);
                return;
            }
            // Days since 1900 and 1/300 seconds since midnight.
            var Time = (DateTime)Value;
            W.Write((Time.Date - BaseDate).Days);
            W.Write((uint)Math.Min(Math.Round((Time - Time.Date).TotalMilliseconds * 0.3), 300 * 86400 - 1));
        }

        private static void WriteBVarChar(BinaryWriter W, string Text)
        {
            W.Write((byte)Text.Length);
            W.Write(Encoding.Unicode.GetBytes(Text));
        }

        private static void WriteEnvChange(BinaryWriter W, byte Type, string NewValue, string OldValue)
        {
            W.Write((byte)0xE3);
            W.Write((ushort)(3 + (NewValue.Length + OldValue.Length) * 2));
            W.Write(Type);
            WriteBVarChar(W, NewValue);
            WriteBVarChar(W, OldValue);
        }

        private static void WriteDone(BinaryWriter W, byte Token, ushort Status, long RowCount)
        {
            W.Write(Token);
            W.Write(Status);
            W.Write((ushort)0xC1);
            W.Write(RowCount);
        }

        private static void WriteError(BinaryWriter W, SqlFailure Failure)
        {
            W.Write((byte)0xAA);
            W.Write((ushort)(14 + (Failure.Message.Length + ServerName.Length) * 2));
            W.Write(Failure.Number);
            W.Write((byte)1);
            W.Write((byte)(Failure.Number == 4060 ? 11 : 16));
            W.Write((ushort)Failure.Message.Length);
            W.Write(Encoding.Unicode.GetBytes(Failure.Message));
            WriteBVarChar(W, ServerName);
            // The procedure name is always empty and the line number always 0, where SQL Server
            // reports where the error was raised.
            W.Write((byte)0);
            W.Write(0);
        }

        private bool ReadMessage(out byte Type, out byte[] Message)
        {
            Type = 0;
            Message = null;
            var Body = new MemoryStream();
            var Header = new byte[8];
            do
            {
                if (!ReadExactly(Header))
                    return false;
                Type = Header[0];
                var Payload = new byte[((Header[2] << 8) | Header[3]) - 8];
                if (!ReadExactly(Payload))
                    return false;
                Body.Write(Payload, 0, Payload.Length);
            }
            while ((Header[1] & 0x01) == 0);
            Message = Body.ToArray();
            return true;
        }

        private bool ReadExactly(byte[] Buffer)
        {
            for (int Read = 0, Count; Read < Buffer.Length; Read += Count)
                if ((Count = Stream.Read(Buffer, Read, Buffer.Length - Read)) <= 0)
                    return false;
            return true;
        }

        /// <summary>Sends a reply (type 4) cut into packets of the negotiated size.</summary>
        private void Send(byte[] Data)
        {
            int Offset = 0;
            byte PacketID = 1;
            do
            {
                var Length = Math.Min(PacketSize - 8, Data.Length - Offset);
                var Packet = new byte[Length + 8];
                Packet[0] = 0x04;
                Packet[1] = (byte)(Offset + Length == Data.Length ? 0x01 : 0x00);
                Packet[2] = (byte)(Packet.Length >> 8);
                Packet[3] = (byte)Packet.Length;
                // Bytes 4 and 5, the SPID, and byte 7 stay 0, where SQL Server puts its session ID
                // in the SPID field.
                Packet[6] = PacketID++;
                Buffer.BlockCopy(Data, Offset, Packet, 8, Length);
                Stream.Write(Packet, 0, Packet.Length);
                Offset += Length;
            }
            while (Offset < Data.Length);
            Stream.Flush();
        }
    }
}
