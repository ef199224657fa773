/*
 * Holds a shop-level settings check and a plain staff record; the check reads one
 * ProgramPropertyValue row through CDBUtil on a connection the caller opened.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace ClsWebInventory
{
    public class Shops
    {
        /// <summary>
        /// Desc: The setting ProgramPropertyValue 3/20/1: 1 where the stock count documents are created automatically
        /// </summary>
        public static bool IsStockCountFromAutoCreate(CDBUtil dbUtil, MySqlConnection conn)
        {
            DataTable dtProperty = dbUtil.List("SELECT PropertyValue FROM ProgramPropertyValue WHERE ProgramTypeID=3 AND PropertyID=20 AND KeyID=1", conn);
            // A missing row counts as off, and only the exact text "1" counts as on.
            return dtProperty.Rows.Count > 0 && dtProperty.Rows[0]["PropertyValue"].ToString() == "1";
        }
    }

    public class Staffs
    {
        public string StaffCode;
        public string StaffFirstName;
        public string StaffLastName;
    }
}
