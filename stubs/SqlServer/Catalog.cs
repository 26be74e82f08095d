// Stand-in for SQL Server: in-memory databases built from the project's T-SQL scripts (CREATE DATABASE/TABLE/PROCEDURE, USE, INSERT).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Arcane.Stubs.SqlServer
{
    /// <summary>An error the stand-in sends to the client as an ERROR token.</summary>
    public sealed class SqlFailure : Exception
    {
        public int Number { get; private set; }

        public SqlFailure(int Number, string Message) : base(Message)
        {
            this.Number = Number;
        }
    }

    public sealed class Column
    {
        public string Name, Type;
        public int Length;
        public bool IsIdentity, IsUnique, IsNullable = true;
        public object Default;
    }

    public sealed class Table
    {
        public string Name;
        public List<Column> Columns = new List<Column>();
        public List<object[]> Rows = new List<object[]>();
        private long NextIdentity = 1;

        public int IndexOf(string ColumnName)
        {
            var Index = Columns.FindIndex(C => string.Equals(C.Name, ColumnName, StringComparison.OrdinalIgnoreCase));
            if (Index < 0)
                throw new SqlFailure(207, string.Format("Invalid column name '{0}'.", ColumnName));
            return Index;
        }

        /// <summary>Inserts a row from column values; identity and defaults fill the other columns. Returns the identity value.</summary>
        public long Insert(IDictionary<string, object> Values)
        {
            var Row = new object[Columns.Count];
            var Given = Values.ToDictionary(Pair => IndexOf(Pair.Key), Pair => Pair.Value);
            for (int i = 0; i < Columns.Count; i++)
            {
                var C = Columns[i];
                // A value given for an identity column is dropped and the counter used instead,
                // where SQL Server refuses such an insert with error 544 while IDENTITY_INSERT is
                // off.
                Row[i] = Catalog.Convert(C, C.IsIdentity ? NextIdentity : Given.ContainsKey(i) ? Given[i] : C.Default);
                if (Row[i] == null && !C.IsNullable)
                    throw new SqlFailure(515, string.Format("Cannot insert the value NULL into column '{0}', table '{1}'.", C.Name, Name));
                // AreEqual never matches null, so any number of NULLs pass this check, where a SQL
                // Server UNIQUE constraint lets only one NULL into the column.
                if (C.IsUnique && Rows.Any(R => Catalog.AreEqual(R[i], Row[i])))
                    throw new SqlFailure(2627, string.Format("Violation of UNIQUE KEY constraint: duplicate key in '{0}.{1}'.", Name, C.Name));
            }
            Rows.Add(Row);
            // The counter moves only after a row is stored, so a failed insert leaves no gap,
            // where SQL Server keeps the identity values taken by failed inserts.
            return NextIdentity++;
        }
    }

    public sealed class Database
    {
        public string Name;
        public Dictionary<string, Table> Tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> Procedures = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public Table GetTable(string TableName)
        {
            Table Result;
            if (!Tables.TryGetValue(TableName, out Result))
                throw new SqlFailure(208, string.Format("Invalid object name '{0}'.", TableName));
            return Result;
        }
    }

    public sealed class Catalog
    {
        /// <summary>Stands for GETDATE() in a default or value until the row is written.</summary>
        private static readonly object GetDate = new object();
        private static readonly string[] Types = { "bigint", "int", "smallint", "tinyint", "bit", "datetime", "nvarchar", "varbinary" };
        private static readonly Regex Token = new Regex(@"--[^\n]*|/\*.*?\*/|N?'(?:[^']|'')*'|\[[^\]]*\]|[\w@#]+|\S", RegexOptions.Singleline);

        public Dictionary<string, Database> Databases = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Every request runs under this lock.</summary>
        public readonly object Locker = new object();

        private List<string> Tokens;
        private int Position;
        private Database Current;

        /// <summary>Runs every *.sql file of the folder, in name order.</summary>
        public static Catalog Load(string ScriptsDirectory)
        {
            var Result = new Catalog();
            foreach (var File in Directory.GetFiles(ScriptsDirectory, "*.sql").OrderBy(F => F, StringComparer.Ordinal))
            {
                try
                {
                    Result.Run(System.IO.File.ReadAllText(File));
                }
                catch (Exception E)
                {
                    throw new InvalidDataException(Path.GetFileName(File) + ": " + E.Message, E);
                }
            }
            return Result;
        }

        /// <summary>Converts a value to the .NET type kept for the column's SQL type.</summary>
        public static object Convert(Column C, object Value)
        {
            Value = ReferenceEquals(Value, GetDate) ? DateTime.Now : Value;
            if (Value == null || Value is DBNull)
                return null;
            var Culture = CultureInfo.InvariantCulture;
            switch (C.Type)
            {
                case "bigint": return System.Convert.ToInt64(Value, Culture);
                case "int": return System.Convert.ToInt32(Value, Culture);
                case "smallint": return System.Convert.ToInt16(Value, Culture);
                case "tinyint": return System.Convert.ToByte(Value, Culture);
                case "bit": return System.Convert.ToBoolean(Value, Culture);
                case "datetime": return System.Convert.ToDateTime(Value, Culture);
                // The column's declared Length is not checked, so longer text is kept whole, where
                // SQL Server rejects it with a truncation error.
                case "nvarchar": return System.Convert.ToString(Value, Culture);
                default:
                    if (!(Value is byte[]))
                        throw new SqlFailure(257, string.Format("Implicit conversion to varbinary is not allowed ({0}).", C.Name));
                    return Value;
            }
        }

        /// <summary>Equality as a WHERE clause sees it: text ignoring case, numbers by value.</summary>
        public static bool AreEqual(object A, object B)
        {
            if (A == null || B == null)
                return false;
            if (A is string || B is string)
                return string.Equals(A.ToString(), B.ToString(), StringComparison.OrdinalIgnoreCase);
            if (A is IConvertible && B is IConvertible && !(A is DateTime) && !(B is DateTime))
                return System.Convert.ToDecimal(A) == System.Convert.ToDecimal(B);
            return A.Equals(B);
        }

        private void Run(string Script)
        {
            Tokens = Token.Matches(Script).Cast<Match>().Select(M => M.Value).Where(T => !T.StartsWith("--") && !T.StartsWith("/*")).ToList();
            Position = 0;
            Current = null;
            // Only GO, semicolons, USE, CREATE DATABASE, CREATE TABLE, CREATE PROCEDURE and INSERT
            // are understood here, and any other statement stops loading with an error, where SQL
            // Server would run it.
            while (Position < Tokens.Count)
            {
                if (Accept(";") || Accept("GO"))
                    continue;
                if (Accept("USE"))
                {
                    var Name = ReadName();
                    if (!Databases.TryGetValue(Name, out Current))
                        throw new InvalidDataException(string.Format("Database '{0}' does not exist.", Name));
                }
                else if (Accept("CREATE") && Accept("DATABASE"))
                {
                    var Name = ReadName();
                    // A second CREATE DATABASE of the same name silently replaces the first, where
                    // SQL Server fails with error 1801.
                    Databases[Name] = new Database { Name = Name };
                }
                else if (Accept("TABLE"))
                    ReadTable();
                else if (Accept("PROCEDURE") || Accept("PROC"))
                {
                    // The stand-in runs the procedure in C# (Procedures.cs); the body up to GO is skipped.
                    CurrentDatabase().Procedures.Add(ReadName());
                    while (Position < Tokens.Count && !Accept("GO"))
                        Position++;
                }
                else if (Accept("INSERT"))
                    ReadInsert();
                else
                    throw Unexpected();
            }
        }

        private Database CurrentDatabase()
        {
            if (Current == null)
                throw new InvalidDataException("No USE before the first table or procedure.");
            return Current;
        }

        private void ReadTable()
        {
            var Result = new Table { Name = ReadName() };
            Expect("(");
            do
            {
                var C = new Column { Name = ReadName(), Type = Next().ToLowerInvariant() };
                if (!Types.Contains(C.Type))
                    throw new InvalidDataException(string.Format("Type '{0}' of column '{1}' is not supported.", C.Type, C.Name));
                if (Accept("("))
                {
                    C.Length = int.Parse(Next(), CultureInfo.InvariantCulture);
                    Expect(")");
                }
                while (Peek() != "," && Peek() != ")")
                {
                    if (Accept("IDENTITY"))
                    {
                        C.IsIdentity = true;
                        if (Accept("("))
                            while (!Accept(")"))
                                Next();
                    }
                    else if (Accept("NOT") && Accept("NULL"))
                        C.IsNullable = false;
                    else if (Accept("NULL"))
                        C.IsNullable = true;
                    else if (Accept("PRIMARY") && Accept("KEY") || Accept("UNIQUE"))
                        C.IsUnique = true;
                    else if (Accept("DEFAULT"))
                        C.Default = ReadLiteral();
                    else
                        throw Unexpected();
                }
                Result.Columns.Add(C);
            }
            while (Accept(","));
            Expect(")");
            // A table with the name of an existing one replaces it, where SQL Server fails with
            // error 2714.
            CurrentDatabase().Tables[Result.Name] = Result;
        }

        private void ReadInsert()
        {
            Accept("INTO");
            var Target = CurrentDatabase().GetTable(ReadName());
            var Names = new List<string>();
            Expect("(");
            do
                Names.Add(ReadName());
            while (Accept(","));
            Expect(")");
            Expect("VALUES");
            do
            {
                var Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                Expect("(");
                foreach (var Name in Names)
                {
                    if (Values.Count > 0)
                        Expect(",");
                    Values[Name] = ReadLiteral();
                }
                Expect(")");
                Target.Insert(Values);
            }
            while (Accept(","));
        }

        /// <summary>A constant: number, 'text' or N'text', 0x hex, NULL or GETDATE().</summary>
        private object ReadLiteral()
        {
            if (Accept("NULL"))
                return null;
            if (Accept("GETDATE"))
            {
                Expect("(");
                Expect(")");
                return GetDate;
            }
            var Negative = Accept("-");
            var Text = Next();
            long Number;
            if (Text.EndsWith("'"))
                return Text.Substring(Text.IndexOf('\'') + 1, Text.Length - Text.IndexOf('\'') - 2).Replace("''", "'");
            if (Text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return Enumerable.Range(0, Text.Length / 2 - 1).Select(i => System.Convert.ToByte(Text.Substring(2 + i * 2, 2), 16)).ToArray();
            if (!long.TryParse(Text, NumberStyles.None, CultureInfo.InvariantCulture, out Number))
                throw new InvalidDataException(string.Format("'{0}' is not a constant.", Text));
            return Negative ? -Number : Number;
        }

        /// <summary>Reads a name such as dbo.Accounts or [Name] and returns its last part.</summary>
        private string ReadName()
        {
            var Name = Next().Trim('[', ']');
            while (Accept("."))
                Name = Next().Trim('[', ']');
            return Name;
        }

        private string Peek()
        {
            return Position < Tokens.Count ? Tokens[Position] : "";
        }

        private string Next()
        {
            if (Position >= Tokens.Count)
                throw new InvalidDataException("Unexpected end of script.");
            return Tokens[Position++];
        }

        private bool Accept(string Expected)
        {
            if (!string.Equals(Peek(), Expected, StringComparison.OrdinalIgnoreCase))
                return false;
            Position++;
            return true;
        }

        private void Expect(string Expected)
        {
            if (!Accept(Expected))
                throw Unexpected();
        }

        private Exception Unexpected()
        {
            return new InvalidDataException(string.Format("Unexpected '{0}' in: {1}", Peek(), string.Join(" ", Tokens.Skip(Math.Max(0, Position - 5)).Take(10))));
        }
    }
}
