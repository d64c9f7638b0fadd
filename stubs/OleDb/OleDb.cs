// STAND-IN: System.Data.OleDb with the Microsoft Jet 4.0 engine behind it (shared/DESIGN.md, section 6).
// Mono's System.Data.OleDb throws NotImplementedException and there is no Jet here, so these classes,
// compiled into DALIA.exe on non-Windows builds, hand the program's SQL to an SQLite file through
// Mono.Data.Sqlite. Only the members the program calls are here; JetSql.cs turns the Jet forms the
// program writes into SQLite's and reads the Jet text sources with their schema.ini.
using System;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal SqliteConnection Inner;

        public OleDbConnection() { }

        public OleDbConnection(string sConnectionString)
        {
            ConnectionString = sConnectionString;
        }

        public string ConnectionString { get; set; }

        public void Open()
        {
            Inner = JetSql.Open(ConnectionString);
        }

        public void Close()
        {
            if (Inner != null)
            {
                Inner.Close();
                Inner.Dispose();
                Inner = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class OleDbParameterCollection
    {
        internal readonly List<object> Values = new List<object>();

        // Jet binds "?" parameters in the order they were added; the name is not used.
        public void AddWithValue(string sName, object oValue)
        {
            Values.Add(oValue);
        }

        public void Clear()
        {
            Values.Clear();
        }
    }

    public class OleDbCommand : IDisposable
    {
        private readonly OleDbParameterCollection parameters = new OleDbParameterCollection();

        public OleDbCommand() { }

        public OleDbCommand(string sCommandText, OleDbConnection oConnection)
        {
            CommandText = sCommandText;
            Connection = oConnection;
        }

        public OleDbConnection Connection { get; set; }
        public string CommandText { get; set; }
        /// <summary>
        /// CommandTimeout is stored but never passed to SQLite in this stub, whereas OleDbCommand
        /// uses it as the wait before a command fails.
        /// </summary>
        public int CommandTimeout { get; set; }
        public OleDbParameterCollection Parameters { get { return parameters; } }

        private SqliteCommand Prepare(string sSql)
        {
            if (Connection == null || Connection.Inner == null)
            {
                throw new InvalidOperationException("La connexion n'est pas ouverte");
            }
            SqliteCommand cmd = Connection.Inner.CreateCommand();
            cmd.CommandText = sSql;
            for (int i = 0; i < parameters.Values.Count; i++)
            {
                cmd.Parameters.Add(new SqliteParameter("@p" + (i + 1), parameters.Values[i] ?? DBNull.Value));
            }
            return cmd;
        }

        public int ExecuteNonQuery()
        {
            // The Jet text source is read here rather than by SQLite.
            if (JetSql.ImportTextSource(Connection.Inner, CommandText))
            {
                return 0;
            }
            using (SqliteCommand cmd = Prepare(JetSql.Translate(CommandText)))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar()
        {
            using (SqliteCommand cmd = Prepare(JetSql.Translate(CommandText)))
            {
                return cmd.ExecuteScalar();
            }
        }

        public OleDbDataReader ExecuteReader()
        {
            SqliteCommand cmd = Prepare(JetSql.Translate(CommandText));
            return new OleDbDataReader(cmd, cmd.ExecuteReader());
        }

        /// <summary>
        /// Dispose does nothing in this stub, unlike OleDbCommand, which frees its resources; each
        /// SqliteCommand is disposed by its own using block or by the reader's Close.
        /// </summary>
        public void Dispose() { }
    }

    public class OleDbDataReader
    {
        private readonly SqliteCommand command;
        private readonly SqliteDataReader reader;

        internal OleDbDataReader(SqliteCommand oCommand, SqliteDataReader oReader)
        {
            command = oCommand;
            reader = oReader;
        }

        public bool HasRows { get { return reader.HasRows; } }

        public bool Read()
        {
            return reader.Read();
        }

        public object this[string sName]
        {
            get { return reader[sName]; }
        }

        public void Close()
        {
            if (!reader.IsClosed)
            {
                reader.Close();
                // Closing the reader also disposes its SqliteCommand here, which
                // OleDbDataReader.Close does not do to its command.
                command.Dispose();
            }
        }
    }

    public class OleDbDataAdapter : IDisposable
    {
        private readonly string sql;
        private readonly string connectionString;

        public OleDbDataAdapter(string sSelect, string sConnectionString)
        {
            sql = sSelect;
            connectionString = sConnectionString;
        }

        public int Fill(DataSet ds, string sTable)
        {
            using (SqliteConnection cnx = JetSql.Open(connectionString))
            using (SqliteCommand cmd = new SqliteCommand(JetSql.Translate(sql), cnx))
            using (SqliteDataAdapter da = new SqliteDataAdapter(cmd))
            {
                return da.Fill(ds, sTable);
            }
        }

        public void Dispose() { }
    }
}
