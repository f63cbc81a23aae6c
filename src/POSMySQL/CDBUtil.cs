using System.Configuration;
using System.Data;
using MySql.Data.MySqlClient;

namespace POSMySQL.POSControl
{
    public class CDBUtil
    {
        // Opens a connection to the database named by the "POSMySQL" connection string of web.config.
        public MySqlConnection EstablishConnection()
        {
            // The caller owns the returned open connection and must close it.
            MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["POSMySQL"].ConnectionString);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Fills and returns a new DataTable with the rows the query reads.
        /// </summary>
        public DataTable List(string sql, MySqlConnection conn)
        {
            DataTable rs = new DataTable();
            new MySqlDataAdapter(sql, conn).Fill(rs);
            return rs;
        }

        // Runs one or more ';'-separated statements.
        public void sqlExecute(string sql, MySqlConnection conn)
        {
            new MySqlCommand(sql, conn).ExecuteNonQuery();
        }
    }
}
