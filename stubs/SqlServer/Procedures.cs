// Stand-in for SQL Server: the SELECT shapes and the four stored procedures of Database/*.sql, run against the in-memory rows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Arcane.Stubs.SqlServer
{
    public sealed class ResultSet
    {
        public List<Column> Columns = new List<Column>();
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>What a statement or procedure gives back: result sets and output parameter values (its return status is 0).</summary>
    public sealed class Outcome
    {
        public List<ResultSet> Sets = new List<ResultSet>();
        public Dictionary<string, object> Outputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    }

    public static class Procedures
    {
        private static readonly Regex Select = new Regex(@"^\s*SELECT\s+(?:TOP\s+(\d+)\s+)?\*\s+FROM\s+(?:dbo\.)?(\w+)\s+WHERE\s+(\w+)\s*=\s*(@\w+)\s*;?\s*$", RegexOptions.IgnoreCase);

        /// <summary>Runs "SELECT [TOP n] * FROM table WHERE column = @param".</summary>
        public static Outcome Query(Database Db, string Text, IDictionary<string, object> Parameters)
        {
            // Only this one SELECT shape runs, and any other text (column lists, joins, other
            // WHERE forms) fails with 102, where SQL Server would execute it.
            var M = Select.Match(Text ?? "");
            if (!M.Success)
                throw new SqlFailure(102, "The SQL Server stand-in does not run this statement: " + Text);
            var Source = Db.GetTable(M.Groups[2].Value);
            var Index = Source.IndexOf(M.Groups[3].Value);
            var Value = Argument(Parameters, M.Groups[4].Value);
            var Rows = Source.Rows.Where(R => Catalog.AreEqual(R[Index], Value));
            if (M.Groups[1].Success)
                Rows = Rows.Take(int.Parse(M.Groups[1].Value));
            var Set = new ResultSet { Columns = Source.Columns, Rows = Rows.Select(R => (object[])R.Clone()).ToList() };
            return new Outcome { Sets = { Set } };
        }

        /// <summary>Runs a stored procedure that the scripts create in this database.</summary>
        public static Outcome Call(Database Db, string Name, IDictionary<string, object> P)
        {
            Name = Name.Split('.').Last().Trim('[', ']');
            if (!Db.Procedures.Contains(Name))
                throw new SqlFailure(2812, string.Format("Could not find stored procedure '{0}'.", Name));
            var Result = new Outcome();
            // The procedure bodies from the scripts are never run: each known name maps to the C#
            // below, so a change to a procedure's T-SQL has no effect here unless this code is
            // changed to match.
            switch (Name.ToLowerInvariant())
            {
                case "account_insert":
                {
                    var Accounts = Db.GetTable("Accounts");
                    if (Exists(Accounts, "Name", Argument(P, "@pName")))
                        return Scalar(Result, -1);
                    if (Exists(Accounts, "EMail", Argument(P, "@pEMail")))
                        return Scalar(Result, -2);
                    Result.Outputs["@pID"] = Accounts.Insert(Values(P, "Name=@pName", "EMail=@pEMail", "Password=@pPassword", "CreationDate=@pDate", "CreationIP=@pUserIP",
                        "IsActivated=@pIsActivated", "IsBanned=@pIsBanned", "IsOnline=@pIsOnline", "LastLogin=@pDate", "LastIP=@pUserIP", "AdminLevel=@pAdminLevel"));
                    return Scalar(Result, 0);
                }
                case "account_updatestate":
                    Update(Db.GetTable("Accounts"), Argument(P, "@pID"), Values(P, "IsOnline=@pIsOnline", "LastLogin=@pLastLogin", "LastIP=@pLastIP"));
                    return Result;
                case "character_insert":
                {
                    var Characters = Db.GetTable("Characters");
                    if (Exists(Characters, "Name", Argument(P, "@pName")))
                        return Scalar(Result, -1);
                    Result.Outputs["@pID"] = Characters.Insert(Values(P, "AccountID=@pAccountID", "Name=@pName", "Slot=@pSlot", "Map=@pMap", "PositionX=@pPositionX", "PositionY=@pPositionY",
                        "Class=@pClass", "HP=@pHP", "SP=@pSP", "HPStones=@pHPStones", "SPStones=@pSPStones", "Money=@pMoney", "IsMale=@pIsMale",
                        "Hair=@pHair", "HairColor=@pHairColor", "Face=@pFace", "BinarySettings=@pBinarySettings"));
                    return Scalar(Result, 0);
                }
                case "character_update_world":
                    Update(Db.GetTable("Characters"), Argument(P, "@pID"), Values(P, "IsMale=@pIsMale", "Hair=@pHair", "HairColor=@pHairColor", "Face=@pFace",
                        "BinarySettings=@pBinarySettings", "LastLogin=@pLastLogin"));
                    return Result;
                default:
                    throw new SqlFailure(2812, string.Format("The SQL Server stand-in has no code for procedure '{0}'.", Name));
            }
        }

        private static object Argument(IDictionary<string, object> P, string Name)
        {
            object Value;
            if (!P.TryGetValue(Name, out Value))
                throw new SqlFailure(201, string.Format("Procedure or statement expects parameter '{0}', which was not supplied.", Name));
            return Value;
        }

        /// <summary>Builds column values from "Column=@param" pairs.</summary>
        private static Dictionary<string, object> Values(IDictionary<string, object> P, params string[] Pairs)
        {
            return Pairs.Select(Pair => Pair.Split('=')).ToDictionary(Pair => Pair[0], Pair => Argument(P, Pair[1]), StringComparer.OrdinalIgnoreCase);
        }

        private static bool Exists(Table Source, string ColumnName, object Value)
        {
            var Index = Source.IndexOf(ColumnName);
            return Source.Rows.Any(R => Catalog.AreEqual(R[Index], Value));
        }

        /// <summary>UPDATE table SET ... WHERE ID = @pID.</summary>
        private static void Update(Table Target, object ID, Dictionary<string, object> Values)
        {
            var Key = Target.IndexOf("ID");
            var Changes = Values.ToDictionary(Pair => Target.IndexOf(Pair.Key), Pair => Catalog.Convert(Target.Columns[Target.IndexOf(Pair.Key)], Pair.Value));
            foreach (var Change in Changes.Where(C => C.Value == null && !Target.Columns[C.Key].IsNullable))
                throw new SqlFailure(515, string.Format("Cannot insert the value NULL into column '{0}', table '{1}'; column does not allow nulls. UPDATE fails.", Target.Columns[Change.Key].Name, Target.Name));
            foreach (var Row in Target.Rows.Where(R => Catalog.AreEqual(R[Key], ID)))
                foreach (var Change in Changes)
                    Row[Change.Key] = Change.Value;
        }

        /// <summary>SELECT Value; as one int row.</summary>
        private static Outcome Scalar(Outcome Result, int Value)
        {
            var Set = new ResultSet { Columns = { new Column { Name = "", Type = "int" } } };
            Set.Rows.Add(new object[] { Value });
            Result.Sets.Add(Set);
            return Result;
        }
    }
}
