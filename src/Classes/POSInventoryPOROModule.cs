/*
 * Writes the lines of a stock count document and cancels stale open counts, all through CDBUtil on
 * a connection the caller opened. The single-material overload wraps its values in one-element
 * arrays and calls the array overload. That overload checks the document once, then writes or
 * updates one line per material.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace POSInventoryPOROModule
{
    public class POSInventoryPOROModule
    {
        public static bool StockCount_AddDocDetail(CDBUtil dbUtil, MySqlConnection conn, int documentId, int shopId, int materialId,
            decimal currentAmount, decimal countAmount, int unitId, bool isMonthly, ref string resultText)
        {
            return StockCount_AddDocDetail(dbUtil, conn, documentId, shopId, new int[] { materialId }, new decimal[] { currentAmount },
                                           new decimal[] { countAmount }, new int[] { unitId }, isMonthly, ref resultText);
        }

        /// <summary>
        /// Desc: Write the lines of an open stock count document: ProductDiscountAmount = system stock, ProductAmount = count
        /// (-1 not counted), both in unitIds; a material that has a line gets it updated, else a new line
        /// </summary>
        public static bool StockCount_AddDocDetail(CDBUtil dbUtil, MySqlConnection conn, int documentId, int shopId, int[] materialIds,
            decimal[] currentAmounts, decimal[] countAmounts, int[] unitIds, bool isMonthly, ref string resultText)
        {
            // Lines are written only while the document is an open (status 1) type 7 count of this
            // shop, so approved or cancelled counts stay as they are.
            DataTable dtDocument = dbUtil.List("SELECT DocumentID FROM Document WHERE DocumentID=@documentId AND ShopID=@shopId " +
                                               " AND DocumentTypeID=7 AND DocumentStatus=1", conn,
                                               new MySqlParameter("@documentId", documentId), new MySqlParameter("@shopId", shopId));
            if (dtDocument.Rows.Count == 0)
            {
                resultText = "Document " + documentId + " of shop " + shopId + " is not an open stock count document";
                return false;
            }

            // The four arrays are read at the same index up to materialIds.Length, so each must be
            // at least that long; isMonthly is not read here.
            for (int i = 0; i < materialIds.Length; i++)
            {
                // Two statements run in one command: the UPDATE changes an existing line, and the
                // INSERT adds one only where NOT EXISTS finds none. Saving a material again
                // therefore updates its line rather than adding another.
                dbUtil.Execute("UPDATE DocDetail SET UnitID=@unitId, ProductAmount=@countAmount, ProductDiscountAmount=@currentAmount " +
                               " WHERE DocumentID=@documentId AND ShopID=@shopId AND MaterialID=@materialId; " +
                               "INSERT INTO DocDetail (DocumentID, ShopID, MaterialID, UnitID, ProductAmount, ProductDiscountAmount) " +
                               " SELECT @documentId, @shopId, @materialId, @unitId, @countAmount, @currentAmount FROM DUAL WHERE NOT EXISTS " +
                               " (SELECT 1 FROM DocDetail WHERE DocumentID=@documentId AND ShopID=@shopId AND MaterialID=@materialId)", conn,
                               new MySqlParameter("@documentId", documentId), new MySqlParameter("@shopId", shopId),
                               new MySqlParameter("@materialId", materialIds[i]), new MySqlParameter("@unitId", unitIds[i]),
                               new MySqlParameter("@countAmount", countAmounts[i]), new MySqlParameter("@currentAmount", currentAmounts[i]));
            }
            // Returns true once the document check passes, even for empty arrays.
            return true;
        }

        /// <summary>
        /// Desc: Cancel (99) the shop's open stock count documents dated before the given month
        /// </summary>
        public static void StockCount_CancelStockCountDocumentBeforeThisMonth(CDBUtil dbUtil, MySqlConnection conn, int month, int year,
            int shopId, ref string resultText)
        {
            // monthStart is the first day of the given month, so an open count dated the last day
            // of the month before is cancelled while one dated the first is kept; resultText is
            // not written.
            dbUtil.Execute("UPDATE Document SET DocumentStatus=99, CancelDate=NOW() WHERE ShopID=@shopId AND DocumentTypeID=7 " +
                           " AND DocumentStatus=1 AND DocumentDate < @monthStart", conn,
                           new MySqlParameter("@shopId", shopId), new MySqlParameter("@monthStart", new DateTime(year, month, 1)));
        }
    }
}
