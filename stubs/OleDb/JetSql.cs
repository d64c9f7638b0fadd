// STAND-IN: the Jet 4.0 engine's SQL and text driver, over SQLite (shared/DESIGN.md, sections 3 and 6).
// Translate turns the Jet forms the program writes into SQLite's; ImportTextSource reads
// [Text;Database=dir;...].[file] with dir/schema.ini; Open creates the database file from dalia.sql
// beside it when it does not exist yet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal static class JetSql
    {
        internal static SqliteConnection Open(string sConnectionString)
        {
            string sFile = null;
            foreach (string sPart in (sConnectionString ?? "").Split(';'))
            {
                int iEq = sPart.IndexOf('=');
                if (iEq > 0 && string.Equals(sPart.Substring(0, iEq).Trim(), "Data Source", StringComparison.OrdinalIgnoreCase))
                {
                    sFile = sPart.Substring(iEq + 1).Trim().Replace('\\', '/');
                }
            }
            if (string.IsNullOrEmpty(sFile))
            {
                throw new ArgumentException("Data Source absent de la chaîne de connexion");
            }
            bool bNew = !File.Exists(sFile);
            string sScript = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(sFile)), "dalia.sql");
            if (bNew && !File.Exists(sScript))
            {
                throw new FileNotFoundException("Base de données introuvable", sFile);
            }
            SqliteConnection cnx = new SqliteConnection("Data Source=" + sFile + ";Version=3;Default Timeout=30");
            cnx.Open();
            if (bNew)
            {
                using (SqliteTransaction tr = cnx.BeginTransaction())
                {
                    foreach (string sStatement in File.ReadAllText(sScript).Split(new[] { ";\n", ";\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (sStatement.Trim().Trim(';') == "") continue;
                        using (SqliteCommand cmd = new SqliteCommand(sStatement, cnx, tr))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    tr.Commit();
                }
            }
            return cnx;
        }

        // ---------------------------------------------------------------- SQL translation

        private enum Kind { Space, Word, Str, Other }

        private class Token
        {
            public Kind Kind;
            public string Text;
            public Token(Kind k, string s) { Kind = k; Text = s; }
            public bool Is(string sWord) { return Kind == Kind.Word && string.Equals(Text, sWord, StringComparison.OrdinalIgnoreCase); }
            public override string ToString() { return Text; }
        }

        private static List<Token> Tokenize(string sql)
        {
            List<Token> l = new List<Token>();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                int j = i + 1;
                Kind k;
                if (char.IsWhiteSpace(c))
                {
                    while (j < sql.Length && char.IsWhiteSpace(sql[j])) j++;
                    k = Kind.Space;
                }
                else if (char.IsLetterOrDigit(c) || c == '_')
                {
                    while (j < sql.Length && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_')) j++;
                    k = Kind.Word;
                }
                else if (c == '\'')
                {
                    while (j < sql.Length && (sql[j] != '\'' || (j + 1 < sql.Length && sql[j + 1] == '\'' && ++j > 0))) j++;
                    j = Math.Min(j + 1, sql.Length);
                    k = Kind.Str;
                }
                else if (c == '[')
                {
                    while (j < sql.Length && sql[j] != ']') j++;
                    j = Math.Min(j + 1, sql.Length);
                    k = Kind.Word;
                }
                else
                {
                    k = Kind.Other;
                }
                l.Add(new Token(k, sql.Substring(i, j - i)));
                i = j;
            }
            return l;
        }

        private static int Next(List<Token> l, int i)
        {
            for (i++; i < l.Count && l[i].Kind == Kind.Space; i++) { }
            return i;
        }

        private static int Prev(List<Token> l, int i)
        {
            for (i--; i >= 0 && l[i].Kind == Kind.Space; i--) { }
            return i;
        }

        // First token at parenthesis depth 0, from 'from', that is the given word.
        private static int FindTop(List<Token> l, int from, string sWord)
        {
            int depth = 0;
            for (int i = from; i < l.Count; i++)
            {
                if (l[i].Text == "(") depth++;
                else if (l[i].Text == ")") depth--;
                else if (depth == 0 && l[i].Is(sWord)) return i;
            }
            return -1;
        }

        private static string Join(List<Token> l, int from, int to)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = from; i < to && i < l.Count; i++) sb.Append(l[i].Text);
            return sb.ToString();
        }

        internal static string Translate(string sql)
        {
            List<Token> l = Tokenize(sql);
            int iParam = 0;
            for (int i = 0; i < l.Count; i++)
            {
                Token t = l[i];
                if (t.Text == "?")
                {
                    t.Text = "@p" + (++iParam);
                }
                else if (t.Text == "+")
                {
                    int p = Prev(l, i), n = Next(l, i);
                    // Only a + next to a string literal becomes ||. Between two text columns it
                    // stays +, which SQLite evaluates as a sum: '1' and '2' give 3 here, where Jet
                    // concatenates them to '12'.
                    if ((p >= 0 && l[p].Kind == Kind.Str) || (n < l.Count && l[n].Kind == Kind.Str))
                    {
                        t.Text = "||";
                    }
                }
                else if (t.Is("INT") && Next(l, i) < l.Count && l[Next(l, i)].Text == "(" && (Prev(l, i) < 0 || l[Prev(l, i)].Text != "."))
                {
                    // INT(x) becomes CAST(x AS INTEGER): the closing parenthesis gets the type.
                    int depth = 0;
                    for (int j = Next(l, i); j < l.Count; j++)
                    {
                        if (l[j].Text == "(") depth++;
                        else if (l[j].Text == ")" && --depth == 0) { l[j].Text = " AS INTEGER)"; break; }
                    }
                    // CAST truncates toward zero, while Jet's Int rounds down, so Int(-2.5) gives
                    // -3 under Jet but -2 here; positive values give the same result.
                    t.Text = "CAST";
                }
                else if (t.Is("WITH") && Next(l, i) < l.Count && l[Next(l, i)].Is("IGNORE"))
                {
                    // CREATE INDEX ... WITH IGNORE NULL
                    l.RemoveRange(i, l.Count - i);
                }
            }

            int iFirst = Next(l, -1);
            if (iFirst >= l.Count) return sql;
            if (l[iFirst].Is("DELETE") && Next(l, iFirst) < l.Count && l[Next(l, iFirst)].Text == "*")
            {
                l[Next(l, iFirst)].Text = "";
            }
            else if (l[iFirst].Is("SELECT"))
            {
                int iInto = FindTop(l, iFirst, "INTO");
                int iFrom = FindTop(l, iFirst, "FROM");
                if (iInto > 0 && (iFrom < 0 || iInto < iFrom))
                {
                    int iName = Next(l, iInto);
                    string sTable = l[iName].Text;
                    return "CREATE TABLE " + sTable + " AS " + Join(l, 0, iInto) + Join(l, iName + 1, l.Count);
                }
            }
            else if (l[iFirst].Is("UPDATE"))
            {
                return TranslateUpdate(l, iFirst);
            }
            return Join(l, 0, l.Count);
        }

        // UPDATE a [INNER JOIN b ON c] SET a.x = v, ... [WHERE w]
        //   becomes UPDATE a SET x = v, ... [FROM b] WHERE (c) AND (w)
        private static string TranslateUpdate(List<Token> l, int iUpdate)
        {
            int iSet = FindTop(l, iUpdate, "SET");
            int iWhere = FindTop(l, iSet, "WHERE");
            int iEnd = iWhere < 0 ? l.Count : iWhere;
            int iJoin = FindTop(l, iUpdate, "JOIN");
            string sTarget, sFrom = "", sOn = "";
            if (iJoin > 0 && iJoin < iSet)
            {
                int iInner = Prev(l, iJoin);
                int iOn = FindTop(l, iJoin, "ON");
                sTarget = Join(l, Next(l, iUpdate), iInner).Trim();
                sFrom = " FROM " + Join(l, Next(l, iJoin), iOn).Trim();
                sOn = Join(l, Next(l, iOn), iSet).Trim();
            }
            else
            {
                sTarget = Join(l, Next(l, iUpdate), iSet).Trim();
            }

            // SQLite takes no table name before the columns it sets.
            StringBuilder sbSet = new StringBuilder();
            int depth = 0;
            bool bTarget = true;
            for (int i = Next(l, iSet); i < iEnd; i++)
            {
                Token t = l[i];
                if (t.Text == "(") depth++;
                else if (t.Text == ")") depth--;
                else if (depth == 0 && t.Text == ",") bTarget = true;
                else if (t.Text == "=") bTarget = false;
                else if (bTarget && t.Kind == Kind.Word && Next(l, i) < iEnd && l[Next(l, i)].Text == ".")
                {
                    i = Next(l, i);
                    continue;
                }
                sbSet.Append(t.Text);
            }

            string sWhere = iWhere < 0 ? "" : Join(l, Next(l, iWhere), l.Count).Trim();
            string sCond = sOn == "" ? sWhere : (sWhere == "" ? sOn : "(" + sOn + ") AND (" + sWhere + ")");
            return "UPDATE " + sTarget + " SET " + sbSet.ToString().Trim() + sFrom + (sCond == "" ? "" : " WHERE " + sCond);
        }

        // ---------------------------------------------------------------- Jet text driver

        private static readonly Regex TextSource = new Regex(
            @"^\s*SELECT\s+\*\s+INTO\s+(\w+)\s+FROM\s+\[Text;Database=([^;\]]*);[^\]]*\]\.\[([^\]]+)\]\s*$",
            RegexOptions.IgnoreCase);

        // SELECT * INTO t FROM [Text;Database=dir;HDR=no;FMT=Delimited].[file]: creates t with the
        // columns of the file's section in dir/schema.ini and loads the file. False for other SQL.
        internal static bool ImportTextSource(SqliteConnection cnx, string sql)
        {
            Match m = TextSource.Match(sql ?? "");
            if (!m.Success) return false;
            string sTable = m.Groups[1].Value;
            string sDir = m.Groups[2].Value.Replace('\\', '/');
            string sFile = m.Groups[3].Value;

            Dictionary<string, string> section = ReadSchemaSection(Path.Combine(sDir, "schema.ini"), sFile);
            string sFormat = section.ContainsKey("FORMAT") ? section["FORMAT"] : "CSVDelimited";
            bool bHeader = section.ContainsKey("COLNAMEHEADER") && section["COLNAMEHEADER"].Equals("True", StringComparison.OrdinalIgnoreCase);

            List<string> names = new List<string>(), types = new List<string>();
            List<int> widths = new List<int>();
            for (int i = 1; section.ContainsKey("COL" + i); i++)
            {
                // ColN=NAME Type [Width n]
                string[] sParts = section["COL" + i].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                names.Add(sParts[0]);
                types.Add(SqliteType(sParts.Length > 1 ? sParts[1] : "Text"));
                int iWidth = 0;
                for (int j = 2; j + 1 < sParts.Length; j++)
                {
                    if (sParts[j].Equals("Width", StringComparison.OrdinalIgnoreCase)) iWidth = int.Parse(sParts[j + 1]);
                }
                widths.Add(iWidth);
            }
            // With no ColN entries, Jet names the columns F1, F2 and so on; here the import fails
            // instead.
            if (names.Count == 0)
            {
                throw new InvalidOperationException("Aucune colonne définie pour " + sFile + " dans schema.ini");
            }

            char cSep = ',';
            Match mDelim = Regex.Match(sFormat, @"^Delimited\((.)\)$", RegexOptions.IgnoreCase);
            if (mDelim.Success) cSep = mDelim.Groups[1].Value[0];
            else if (sFormat.Equals("TabDelimited", StringComparison.OrdinalIgnoreCase)) cSep = '\t';
            bool bFixed = sFormat.Equals("FixedLength", StringComparison.OrdinalIgnoreCase);

            using (SqliteTransaction tr = cnx.BeginTransaction())
            {
                StringBuilder sbCreate = new StringBuilder("CREATE TABLE " + sTable + " (");
                StringBuilder sbInsert = new StringBuilder("INSERT INTO " + sTable + " VALUES (");
                for (int i = 0; i < names.Count; i++)
                {
                    sbCreate.Append((i > 0 ? ", " : "") + names[i] + " " + types[i]);
                    sbInsert.Append((i > 0 ? ", " : "") + "@c" + i);
                }
                using (SqliteCommand cmd = new SqliteCommand(sbCreate + ")", cnx, tr))
                {
                    cmd.ExecuteNonQuery();
                }
                // The file is always read with Encoding.Default; a CharacterSet entry in the
                // section is never looked at, while Jet switches between ANSI and OEM on it.
                using (SqliteCommand ins = new SqliteCommand(sbInsert + ")", cnx, tr))
                using (StreamReader sr = new StreamReader(Path.Combine(sDir, sFile), Encoding.Default))
                {
                    string sLine;
                    bool bFirst = true;
                    while ((sLine = sr.ReadLine()) != null)
                    {
                        if (bFirst && bHeader) { bFirst = false; continue; }
                        bFirst = false;
                        if (sLine.Trim() == "") continue;
                        ins.Parameters.Clear();
                        int iPos = 0;
                        // Fields are cut at every separator and only their outer quotes are
                        // trimmed, so "a,b" in a comma file gives two fields here, where Jet keeps
                        // a quoted separator inside one field.
                        string[] sFields = bFixed ? null : sLine.Split(cSep);
                        for (int i = 0; i < names.Count; i++)
                        {
                            string sVal;
                            if (bFixed)
                            {
                                sVal = iPos < sLine.Length ? sLine.Substring(iPos, Math.Min(widths[i], sLine.Length - iPos)) : "";
                                iPos += widths[i];
                            }
                            else
                            {
                                sVal = i < sFields.Length ? sFields[i].Trim().Trim('"') : "";
                            }
                            ins.Parameters.Add(new SqliteParameter("@c" + i, Value(sVal.Trim(), types[i])));
                        }
                        ins.ExecuteNonQuery();
                    }
                }
                tr.Commit();
            }
            return true;
        }

        private static Dictionary<string, string> ReadSchemaSection(string sSchema, string sFile)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            bool bIn = false, bFound = false;
            foreach (string sRaw in File.ReadAllLines(sSchema, Encoding.Default))
            {
                string sLine = sRaw.Trim();
                if (sLine.StartsWith("["))
                {
                    bIn = sLine.Trim('[', ']').Equals(sFile, StringComparison.OrdinalIgnoreCase);
                    bFound |= bIn;
                }
                else if (bIn && sLine.Contains("="))
                {
                    int iEq = sLine.IndexOf('=');
                    d[sLine.Substring(0, iEq).Trim().ToUpperInvariant()] = sLine.Substring(iEq + 1).Trim();
                }
            }
            // A file without its own section throws here, while Jet reads it with its default text
            // settings.
            if (!bFound)
            {
                throw new InvalidOperationException("Section [" + sFile + "] absente de " + sSchema);
            }
            return d;
        }

        private static string SqliteType(string sJetType)
        {
            switch (sJetType.ToUpperInvariant())
            {
                case "BYTE": case "SHORT": case "INTEGER": case "LONG": case "BIT":
                    return "INTEGER";
                case "SINGLE": case "DOUBLE": case "CURRENCY": case "FLOAT":
                    return "DOUBLE";
                // DateTime and any other unlisted type become TEXT, so dates are stored as the
                // strings found in the file rather than as Jet date values.
                default:
                    return "TEXT";
            }
        }

        // Blank values, and numbers that do not read as numbers, give NULL as with Jet.
        private static object Value(string sVal, string sType)
        {
            if (sVal == "") return DBNull.Value;
            if (sType == "INTEGER")
            {
                long l;
                return long.TryParse(sVal, NumberStyles.Integer, CultureInfo.InvariantCulture, out l) ? (object)l : DBNull.Value;
            }
            if (sType == "DOUBLE")
            {
                double d;
                return double.TryParse(sVal.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (object)d : DBNull.Value;
            }
            return sVal;
        }
    }
}
