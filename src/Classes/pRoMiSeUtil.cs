using System;
using System.Data;
using System.Globalization;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace pRoMiSeUtil
{
    public class pRoMiSeUtil
    {
        /// <summary>
        /// Desc: A quoted date literal for MySQL, 'yyyy-MM-dd'
        /// </summary>
        public static string FormatDateForMySQL(DateTime date)
        {
            return "'" + date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
        }
    }

    public class FormatClass
    {
        public string CultureString;
        public string FullDateFormat;
        public string FullDateTimeFormat;
        public string MaterialQtyFormat;
    }

    public class UtilityFunction
    {
        /// <summary>
        /// Desc: Fill the formats of a language from the Language table; a language that has no row leaves them as they are
        /// </summary>
        public void FormatParam(ref FormatClass formatClass, int langId, MySqlConnection conn)
        {
            DataTable dtLang = new CDBUtil().List("SELECT CultureString, FullDateFormat, FullDateTimeFormat, MaterialQtyFormat " +
                                                  " FROM Language WHERE LangID=@langId", conn, new MySqlParameter("@langId", langId));
            if (dtLang.Rows.Count > 0)
            {
                formatClass.CultureString = dtLang.Rows[0]["CultureString"].ToString();
                formatClass.FullDateFormat = dtLang.Rows[0]["FullDateFormat"].ToString();
                formatClass.FullDateTimeFormat = dtLang.Rows[0]["FullDateTimeFormat"].ToString();
                formatClass.MaterialQtyFormat = dtLang.Rows[0]["MaterialQtyFormat"].ToString();
            }
        }
    }
}
