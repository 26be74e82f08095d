using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Arcane.Engine.IO
{
    /// <summary>Provides forward-only, read-only, advanced features for accessing the data in a <see cref="DataTable">DataTable</see>.</summary>
    public class AdvDataTableReader : IDisposable
    {
        /// <summary>Gets the table.</summary>
        public DataTable Table { get; private set; }

        /// <summary>Initializes a new instance of the <see cref="AdvDataTableReader"/> class.</summary>
        /// <param name="Table">The Table.</param>
        /// <param name="AutoLoad">If true then the columns list and internal reader will be automatically initialized.</param>
        public AdvDataTableReader(DataTable Table, bool AutoLoad = true)
        {
            // With AutoLoad false, Load must be called before Read, Reset or any getter, because
            // reader and ColumnsByName stay null until then.
            this.Table = Table;

            if (AutoLoad)
                this.Load();
        }
        /// <summary>Releases unmanaged and - optionally - managed resources</summary>
        public void Dispose()
        {
            Table = null;

            if (reader != null) reader.Dispose();
            reader = null;

            if (ColumnsByName != null) ColumnsByName.Clear();
            ColumnsByName = null;
        }

        private DataTableReader reader;
        private Dictionary<string, int> ColumnsByName;

        /// <summary>Throws an standarized exception for when a column can't be found during one of the reader functions.</summary>
        private void ThrowColumnException(string ColumnName)
        {
            // This always throws, so a getter never goes on to read with the index left by a
            // failed lookup.
            throw new InvalidOperationException(string.Format("[Table: {0}] Can't find column with name '{1}'.", Table.TableName, ColumnName));
        }

        /// <summary>Initializes the internal <see cref="DataTableReader">reader</see> and columns list.</summary>
        public void Load()
        {
            // Calling Load again starts a new reader before the first row and rebuilds the column
            // map.
            reader = new DataTableReader(Table);

            ColumnsByName = new Dictionary<string, int>();
            int i = 0;
            foreach (DataColumn d in Table.Columns)
            {
                // Keys are lowercased here and every getter lowercases its argument, so lookups
                // ignore case. The stored value is the column ordinal the reader expects.
                ColumnsByName.Add(d.ColumnName.ToLower(), i);
                i++;
            }
        }
        /// <summary>Advances the <see cref="DataTableReader"/> to the next record.</summary>
        /// <returns><b>true</b> if there are more rows; otherwise, <b>false</b>.</returns>
        public bool Read()
        {
            return reader.Read();
        }
        /// <summary>This closes and disposes the internal <see cref="DataTableReader"/> and creates a new one.</summary>
        public void Reset()
        {
            // The new reader is positioned before the first row, so Read must be called before any
            // getter.
            reader.Close();
            reader.Dispose();

            reader = new DataTableReader(Table);
        }

        public bool GetBool(string ColName)
        {
            int i;
            // Every getter uses this lookup, and a missing name throws InvalidOperationException
            // naming the table and the column. A DBNull value is not handled and throws from the
            // reader or from Convert.
            if (!ColumnsByName.TryGetValue(ColName.ToLower(), out i)) ThrowColumnException(ColName);

            return reader.GetBoolean(i);
        }
        public bool GetBoolFromByte(string ColName)
        {
            int i;
            if (!ColumnsByName.TryGetValue(ColName.ToLower(), out i)) ThrowColumnException(ColName);

            // Only a stored 1 gives true; 0, 2 and any other value give false. The column must
            // already hold a byte.
            return reader.GetByte(i) == 1;
        }
        public byte GetByte(string ColName)
        {
            int i;
            if (!ColumnsByName.TryGetValue(ColName.ToLower(), out i)) ThrowColumnException(ColName);

            // Convert changes the stored type. A wider column holding 200 converts, while 300
            // throws OverflowException.
            return Convert.ToByte(reader.GetValue(i));
        }
        public UInt16 GetUInt16(string ColName)
        {
            int i;
            if (!ColumnsByName.TryGetValue(ColName.ToLower(), out i)) ThrowColumnException(ColName);

            return Convert.ToUInt16(reader.GetValue(i));
        }
        public UInt32 GetUInt32(string ColName)
        {
            int i;
            if (!ColumnsByName.TryGetValue(ColName.ToLower(), out i)) ThrowColumnException(ColName);

            return Convert.ToUInt32(reader.GetValue(i));
        }
        public UInt64 GetUInt64(string ColName)
        {
            int i;
            if (!ColumnsByName.TryGetValue(ColName.ToLower(), out i)) ThrowColumnException(ColName);

            return Convert.ToUInt64(reader.GetValue(i));
        }
        public Int16 GetInt16(string ColName)
        {
            int i;
            if (!ColumnsByName.TryGetValue(ColName.ToLower(), out i)) ThrowColumnException(ColName);

            return Convert.ToInt16(reader.GetValue(i));
        }
        public Int32 GetInt32(string ColName)
        {
            int i;
            if (!ColumnsByName.TryGetValue(ColName.ToLower(), out i)) ThrowColumnException(ColName);

            return Convert.ToInt32(reader.GetValue(i));
        }
        public Int64 GetInt64(string ColName)
        {
            int i;
            if (!ColumnsByName.TryGetValue(ColName.ToLower(), out i)) ThrowColumnException(ColName);

            return Convert.ToInt64(reader.GetValue(i));
        }
        public string GetString(string ColName)
        {
            int i;
            if (!ColumnsByName.TryGetValue(ColName.ToLower(), out i)) ThrowColumnException(ColName);

            // Unlike the numeric getters this does no conversion, so the column must hold a
            // string.
            return reader.GetString(i);
        }
        public DateTime GetDatetime(string ColName)
        {
            int i;
            if (!ColumnsByName.TryGetValue(ColName.ToLower(), out i)) ThrowColumnException(ColName);

            // Convert.ToDateTime also parses a string column, using the current culture.
            return Convert.ToDateTime(reader.GetValue(i));
        }
        public object GetValue(string ColName)
        {
            int i;
            if (!ColumnsByName.TryGetValue(ColName.ToLower(), out i)) ThrowColumnException(ColName);

            return reader.GetValue(i);
        }
    }
}
