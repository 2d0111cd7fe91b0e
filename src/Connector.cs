/*
 * Wraps one MySqlConnection built from a connection string. Connect and ConnectAsync catch any
 * error from opening and report success only through the connection state, so callers test a bool
 * instead of handling exceptions.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Threading.Tasks;

namespace Data_Migrator
{
    public class Connector : IDisposable
    {
        private readonly MySqlConnection connection;
        /// <summary>
        /// A wrong host or login yields false, and the error text is discarded.
        /// </summary>
        public bool Connect()
        {
            try
            {
                connection.Open();
            }
            catch { }
            return connection.State == ConnectionState.Open;
        }
        public async Task<bool> ConnectAsync()
        {
            try
            {
                await connection.OpenAsync();
            }
            catch { }
            return connection.State == ConnectionState.Open;
        }
        /// <summary>
        /// Closes only an open connection, so calling it after a failed Connect does nothing.
        /// </summary>
        public void Disconnect()
        {
            if (connection.State == ConnectionState.Open)
            {
                connection.Close();
            }
        }
        public void Dispose()
        {
            connection.Dispose();
        }
        public MySqlConnection Connection
        {
            get
            {
                return connection;
            }
        }
        public Connector(string ConnectionString)
        {
            connection = new MySqlConnection(ConnectionString);
        }
    }
}
