using System;
using System.Data;
using System.IO;

namespace Arcane.Engine.IO
{
    /// <summary>
    /// Reads a tab-separated text table file into a DataSet with one DataTable per table in it.
    /// A line's first cell says what the line is: "#table" starts a table and names it,
    /// "#columnname" gives its columns and each "#record" adds a row; "#end" ends the file. Other
    /// lines are skipped, and ';' starts a comment that runs to the end of the line. Every cell is
    /// kept as trimmed text.
    /// </summary>
    public sealed class ShineTable : IDisposable
    {
        /// <summary>Gets the tables read from the file, by their names.</summary>
        public DataSet DataSet { get; private set; }

        public ShineTable(string Filename)
        {
            if (!File.Exists(Filename))
                throw new FileNotFoundException("Can't find table file.", Filename);

            DataSet = new DataSet(Path.GetFileName(Filename));
            Load(Filename);
        }
        public void Dispose()
        {
            if (DataSet != null) DataSet.Dispose();
            DataSet = null;
        }

        private void Load(string Filename)
        {
            DataTable Table = null;
            string[] Lines = File.ReadAllLines(Filename);

            for (int i = 0; i < Lines.Length; i++)
            {
                string Line = Lines[i];
                int Comment = Line.IndexOf(';');
                if (Comment >= 0)
                    Line = Line.Substring(0, Comment);

                string[] Cells = Line.Split('\t');
                for (int j = 0; j < Cells.Length; j++)
                    Cells[j] = Cells[j].Trim();

                switch (Cells[0].ToLower())
                {
                    case "#table":
                        Table = DataSet.Tables.Add(Cells.Length > 1 ? Cells[1] : string.Empty);
                        break;
                    case "#columnname":
                        if (Table == null)
                            throw new InvalidDataException(string.Format("[{0}:{1}] Column names before any table.", Filename, i + 1));

                        for (int j = 1; j < Cells.Length; j++)
                        {
                            if (Cells[j].Length > 0)
                                Table.Columns.Add(Cells[j], typeof(string));
                        }
                        break;
                    case "#record":
                        if (Table == null)
                            throw new InvalidDataException(string.Format("[{0}:{1}] Record before any table.", Filename, i + 1));

                        // Missing cells are left empty and cells past the last column are dropped.
                        object[] Values = new object[Table.Columns.Count];
                        for (int j = 0; j < Values.Length; j++)
                            Values[j] = j + 1 < Cells.Length ? Cells[j + 1] : string.Empty;

                        Table.Rows.Add(Values);
                        break;
                    case "#end":
                        return;
                }
            }
        }
    }
}
