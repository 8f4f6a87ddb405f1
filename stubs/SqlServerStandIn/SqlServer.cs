// Stand-in for Microsoft SQL Server: a TDS listener on 127.0.0.1 keeping each database in a SQLite file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class SqlServer : IDisposable
    {
        private readonly string folder;
        private readonly TcpListener listener;
        private readonly List<TdsSession> sessions = new List<TdsSession>();
        private bool disposed;

        public SqlServer(string folder)
        {
            this.folder = folder;
            foreach (string database in new[] { "Pracnet", "Medinet", "MedinetClinic" })
            {
                RunSqlFile(database);
            }
            // Listens on loopback only, on a free port the OS picks each run, where SQL Server
            // normally uses a fixed port such as 1433. Clients must therefore use Port or
            // ConnectionString.
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Thread thread = new Thread(Accept);
            thread.IsBackground = true;
            thread.Start();
        }

        public int Port { get; private set; }

        public string ConnectionString(string database)
        {
            // The user name and password are never checked, because the login reads only the
            // database name, unlike SQL Server, which rejects a wrong password.
            return "Server=127.0.0.1," + Port + ";Database=" + database + ";User Id=sa;Password=x;Encrypt=false";
        }

        public void Dispose()
        {
            lock (sessions)
            {
                disposed = true;
                listener.Stop();
                foreach (TdsSession session in sessions)
                {
                    session.Close();
                }
                sessions.Clear();
            }
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                TdsSession session = new TdsSession(client, folder);
                lock (sessions)
                {
                    if (disposed)
                    {
                        client.Dispose();
                        return;
                    }
                    sessions.Add(session);
                }
                Thread thread = new Thread(() =>
                {
                    session.Run();
                    lock (sessions)
                    {
                        sessions.Remove(session);
                    }
                });
                thread.IsBackground = true;
                thread.Start();
            }
        }

        // Adds what the EF model does not hold (views, tables only the T-SQL touches) to an existing database file.
        private void RunSqlFile(string database)
        {
            string path = Path.Combine(folder, database + ".db");
            if (!File.Exists(path))
            {
                return;
            }
            string script;
            using (Stream resource = typeof(SqlServer).Assembly.GetManifestResourceStream(database + ".sql"))
            using (StreamReader reader = new StreamReader(resource))
            {
                script = reader.ReadToEnd();
            }
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = path;
            builder.Pooling = false;
            using (SqliteConnection connection = new SqliteConnection(builder.ToString()))
            using (SqliteCommand command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = script;
                command.ExecuteNonQuery();
            }
        }
    }
}
