using System;
using System.Configuration;
using System.Data;
using MySql.Data.MySqlClient;

namespace POSMySQL.POSControl
{
    public class CDBUtil
    {
        /// <summary>
        /// Desc: Open a connection to the database named by the connection string "POSConnection" of web.config
        /// </summary>
        public MySqlConnection EstablishConnection()
        {
            MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["POSConnection"].ConnectionString);
            conn.Open();
            return conn;
        }

        public DataTable List(string sqlStr, MySqlConnection conn, params MySqlParameter[] parameters)
        {
            MySqlCommand myCommand = new MySqlCommand(sqlStr, conn);
            myCommand.Parameters.AddRange(parameters);

            DataTable dtResult = new DataTable();
            MySqlDataAdapter adapter = new MySqlDataAdapter(myCommand);
            adapter.Fill(dtResult);
            return dtResult;
        }

        public int Execute(string sqlStr, MySqlConnection conn, params MySqlParameter[] parameters)
        {
            MySqlCommand myCommand = new MySqlCommand(sqlStr, conn);
            myCommand.Parameters.AddRange(parameters);
            return myCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Desc: Run an INSERT and return the id it gave the new row
        /// </summary>
        public int Insert(string sqlStr, MySqlConnection conn, params MySqlParameter[] parameters)
        {
            MySqlCommand myCommand = new MySqlCommand(sqlStr, conn);
            myCommand.Parameters.AddRange(parameters);
            myCommand.ExecuteNonQuery();
            return (int)myCommand.LastInsertedId;
        }
    }
}
