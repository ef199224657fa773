/*
 * Records an error text, with the database server's current time, in the ErrorDetail table on a
 * connection the caller opened.
 */
using System;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace POSDBSQLFront
{
    public class POSUtilSQL
    {
        public static void InsertErrorDetail(CDBUtil dbUtil, MySqlConnection conn, string errorText)
        {
            dbUtil.Execute("INSERT INTO ErrorDetail (ErrorTime, ErrorText) VALUES (NOW(), @errorText)", conn,
                new MySqlParameter("@errorText", errorText));
        }
    }
}
