/*
 * Loads an encrypted binary table file into a DataTable named after the file. The raw bytes after
 * a fixed header are read, decrypted in place by SHNCrypto, then parsed as a small header, a list
 * of column definitions and the rows. Each column records its raw type code and length in an
 * SHNColumn, and the row loop switches on that code to pick how many bytes to read. GetColumnType
 * maps the same codes to the CLR types given to the columns. The constructor calls the base Load
 * only after the table has been filled.
 */
using System;
using System.Data;
using System.IO;

using Arcane.Engine.Cryptography;

namespace Arcane.Engine.IO
{
    public sealed class SHNReader : AdvDataTableReader
    {
        /// <summary>
        /// A missing file raises FileNotFoundException before anything is read, and the table is
        /// named after the file name without its directory.
        /// </summary>
        public SHNReader(string Filename)
            : base(new DataTable(Path.GetFileName(Filename)), false)
        {
            if (!File.Exists(Filename))
                throw new FileNotFoundException("Can't find SHN fille.", Filename);

            LoadSHNFile(Filename);
            Load();
        }

        private void LoadSHNFile(string Filename)
        {
            byte[] data;

            using (FileStream fs = File.Open(Filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (BinaryReader br = new BinaryReader(fs))
            {
                // The first 32 bytes are skipped unread.
                br.ReadBytes(32);

                // 0x24 is the 32 skipped bytes plus this 4-byte field, so the stored value counts
                // from the start of the file; for example, a stored 136 leaves 100 payload bytes.
                int DataLength = br.ReadInt32() - 0x24;

                data = br.ReadBytes(DataLength);
            }

            // The whole payload is decrypted before parsing, so every field read below, the header
            // included, comes from the decrypted buffer.
            SHNCrypto.Instance.Crypt(ref data, 0, data.Length);

            using (MemoryReader br = new MemoryReader(data, null))
            {
                uint TableHash;
                br.ReadUInt32(out TableHash);

                uint DataCount;
                br.ReadUInt32(out DataCount);

                uint KeyColumnHash;
                br.ReadUInt32(out KeyColumnHash);

                uint ColCount;
                br.ReadUInt32(out ColCount);

                // Add Columns
                int unnamedCount = 0;

                for (int i = 0; i < ColCount; i++)
                {
                    // Names that are under 2 characters once trimmed are replaced with Undefined
                    // 0, Undefined 1 and so on, in order of appearance, so the columns get
                    // distinct names; kept names are not trimmed.
                    string Name = br.ReadPaddedString(0x30);

                    uint TypeCode;
                    br.ReadUInt32(out TypeCode);

                    int length;
                    br.ReadInt32(out length);

                    // SHNType and SHNLength are kept on the column because the row loop reads them
                    // again for each field.
                    SHNColumn Column = new SHNColumn()
                    {
                        ColumnName = Name.Trim().Length < 2 ? "Undefined " + unnamedCount++ : Name,
                        DataType = GetColumnType(TypeCode),
                        SHNType = TypeCode,
                        SHNLength = length
                    };

                    Table.Columns.Add(Column);
                }

                // One array is reused for every row; Rows.Add copies its values into a new
                // DataRow, so overwriting the array for the next row leaves earlier rows
                // unchanged.
                object[] NewRecord = new object[Table.Columns.Count];

                for (uint i = 0; i < DataCount; i++)
                {
                    ushort totalLength;
                    // Read at the start of each row, this length is used only by 0x1a columns.
                    br.ReadUInt16(out totalLength);

                    for (int j = 0; j < Table.Columns.Count; j++)
                    {
                        // Fields are read in column order at the width their type code implies;
                        // any code not listed throws and ends the whole load.
                        switch (((SHNColumn)Table.Columns[j]).SHNType)
                        {
                            case 0x01:
                            case 0x0c:
                            case 0x10: // Byte
                                {
                                    byte value;
                                    br.ReadByte(out value);
                                    NewRecord[j] = value;
                                    break;
                                }
                            case 0x02: // 2byte 숫자
                                {
                                    ushort value;
                                    br.ReadUInt16(out value);
                                    NewRecord[j] = value;
                                    break;
                                }
                            case 0x03:
                            case 0x0b:
                            case 0x12:
                            case 0x1b: // 4Byte 숫자
                                {
                                    uint value;
                                    br.ReadUInt32(out value);
                                    NewRecord[j] = value;
                                    break;
                                }
                            case 0x05: // Float
                                {
                                    float value;
                                    br.ReadFloat(out value);
                                    NewRecord[j] = value;
                                    break;
                                }
                            case 0x09:
                            case 0x18:
                                // These string codes are fixed-width, padded to the length the
                                // column declared.
                                NewRecord[j] = br.ReadPaddedString(((SHNColumn)Table.Columns[j]).SHNLength);
                                break;
                            case 0x0d:
                            case 0x15: // Short
                                {
                                    short value;
                                    br.ReadInt16(out value);
                                    NewRecord[j] = value;
                                    break;
                                }
                            case 0x14:
                                {
                                    sbyte value;
                                    br.ReadSByte(out value);
                                    NewRecord[j] = value;
                                    break;
                                }
                            case 0x16:
                                {
                                    int value;
                                    br.ReadInt32(out value);
                                    NewRecord[j] = value;
                                    break;
                                }
                            case 0x1a:
                                {
                                    // The width is taken from the row's length minus the header's
                                    // KeyColumnHash plus 1; for example, totalLength 50 and
                                    // KeyColumnHash 40 read 11 bytes.
                                    NewRecord[j] = br.ReadPaddedString(((int)totalLength) - ((int)KeyColumnHash) + 1);
                                    break;
                                }
                            default:
                                throw new Exception("New column type found");
                        }
                    }

                    Table.Rows.Add(NewRecord);
                }
            }
        }

        /// <summary>
        /// Gives the DataType for each column and must agree with the widths read in the row
        /// switch; an unknown code maps to object, though the row loop would throw on that code
        /// anyway.
        /// </summary>
        private static Type GetColumnType(uint pCode)
        {
            switch(pCode)
            {
                case 0x01:
                case 0x0c:
                    return typeof(byte);
                case 0x02:
                    return typeof(ushort);
                case 0x03:
                case 0x0b:
                    return typeof(uint);
                case 0x05:
                    return typeof(float);
                case 0x0d:
                case 0x15:
                    return typeof(short);
                case 0x10:
                    return typeof(byte);
                case 0x12:
                case 0x1b:
                    return typeof(uint);
                case 0x14:
                    return typeof(sbyte);
                case 0x16:
                    return typeof(int);
                case 0x09:
                case 0x18:
                case 0x1a:
                    return typeof(string);

                default:
                    return typeof(object);
            }
        }
    }
}
