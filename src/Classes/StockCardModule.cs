using System;
using System.Data;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace POSInventoryStockCardModule
{
    public class StockCardModule
    {
        /// <summary>
        /// Desc: The document types that move stock (the stock card's columns), with their MovementInStock
        /// </summary>
        public static DataTable StockCountColumn(CDBUtil dbUtil, MySqlConnection conn)
        {
            return dbUtil.List("SELECT DISTINCT DocumentTypeID, MovementInStock FROM DocumentType " +
                               " WHERE MovementInStock <> 0 AND DocumentTypeID NOT IN (7, 10)", conn);
        }

        public static DataTable MonthlyStockCountViewDetail(CDBUtil dbUtil, MySqlConnection conn, DataTable dtColumn, int shopId,
            DateTime dateFrom, DateTime dateTo, int viewOption1, int viewOption2, int viewOption3, int viewOption4, string viewFlag)
        {
            return MonthlyStockCountViewDetail(dbUtil, conn, dtColumn, shopId, dateFrom, dateTo, 0, shopId, viewOption1, viewOption2, viewOption3, viewOption4, viewFlag);
        }

        /// <summary>
        /// Desc: One row per material of the shop (only those of the count document docId where it is given) with the stock
        /// at the end of the month in small units (Summary): the opening of the approved carry-forward document (type 10)
        /// of the month plus the approved moving documents dated in the month, each times its type's MovementInStock.
        /// The view options are not used by this view.
        /// </summary>
        public static DataTable MonthlyStockCountViewDetail(CDBUtil dbUtil, MySqlConnection conn, DataTable dtColumn, int shopId,
            DateTime dateFrom, DateTime dateTo, int docID, int invId, int viewOption1, int viewOption2, int viewOption3, int viewOption4, string viewFlag)
        {
            DataTable dtData = dbUtil.List("SELECT m.MaterialID, m.MaterialCode, m.MaterialName, m.UnitSmallID, m.UnitLargeID, m.UnitRatio, " +
                                           " u.UnitName AS StockCountUnitName, CAST(0 AS DECIMAL(18,4)) AS Summary " +
                                           " FROM Materials m LEFT JOIN Units u ON u.UnitID=m.UnitLargeID " +
                                           " WHERE m.ShopID=@shopId" +
                                           (docID > 0 ? " AND m.MaterialID IN (SELECT MaterialID FROM DocDetail WHERE DocumentID=@docId AND ShopID=@invId)" : "") +
                                           " ORDER BY m.MaterialCode, m.MaterialID", conn,
                                           new MySqlParameter("@shopId", shopId), new MySqlParameter("@docId", docID), new MySqlParameter("@invId", invId));

            DataTable dtMovement = dbUtil.List("SELECT dd.MaterialID, d.DocumentTypeID, " +
                                               " SUM(dd.ProductAmount * IF(dd.UnitID=m.UnitLargeID, m.UnitRatio, 1)) AS Amount " +
                                               " FROM Document d INNER JOIN DocDetail dd ON dd.DocumentID=d.DocumentID AND dd.ShopID=d.ShopID " +
                                               " INNER JOIN Materials m ON m.MaterialID=dd.MaterialID " +
                                               " WHERE d.ProductLevelID=@shopId AND d.DocumentStatus=2 " +
                                               " AND ((d.DocumentTypeID=10 AND d.DocumentYear=@year AND d.DocumentMonth=@month) " +
                                               " OR (d.DocumentTypeID NOT IN (7, 10) AND d.DocumentDate BETWEEN @dateFrom AND @dateTo)) " +
                                               " GROUP BY dd.MaterialID, d.DocumentTypeID", conn,
                                               new MySqlParameter("@shopId", shopId), new MySqlParameter("@year", dateFrom.Year),
                                               new MySqlParameter("@month", dateFrom.Month), new MySqlParameter("@dateFrom", dateFrom.Date),
                                               new MySqlParameter("@dateTo", dateTo.Date));

            foreach (DataRow movement in dtMovement.Rows)
            {
                int documentTypeId = Convert.ToInt32(movement["DocumentTypeID"]);
                int movementInStock = documentTypeId == 10 ? 1 : 0;
                foreach (DataRow column in dtColumn.Rows)
                {
                    if (Convert.ToInt32(column["DocumentTypeID"]) == documentTypeId)
                    {
                        movementInStock = Convert.ToInt32(column["MovementInStock"]);
                    }
                }

                foreach (DataRow material in dtData.Select("MaterialID=" + movement["MaterialID"]))
                {
                    material["Summary"] = (decimal)material["Summary"] + (decimal)movement["Amount"] * movementInStock;
                }
            }
            return dtData;
        }

        /// <summary>
        /// Desc: The amount of a cell (in small units) in the stock-count (large) unit of its material
        /// </summary>
        public static decimal ConvertMaterialAmountInStockCountToStockCountUnit(DataTable dtData, int row, string column)
        {
            return Convert.ToDecimal(dtData.Rows[row][column]) / Convert.ToDecimal(dtData.Rows[row]["UnitRatio"]);
        }

        /// <summary>
        /// Desc: Per line of the count document: the stock now (CurrentStockInDocument, count unit), the count (ProductAmount),
        /// UnitID, and UpdateInDB = 1 where the stock now differs from the system stock saved in the line
        /// </summary>
        public static DataTable CompareCurrentStockInDBAndStockCountForMonthlyStockDocument(CDBUtil dbUtil, MySqlConnection conn,
            int documentId, int shopId, int invId, DateTime dateFrom, DateTime dateTo, string viewFlag)
        {
            DataTable dtStock = MonthlyStockCountViewDetail(dbUtil, conn, StockCountColumn(dbUtil, conn), invId, dateFrom, dateTo,
                                                            documentId, shopId, 1, 1, 1, 1, viewFlag);
            DataTable dtResult = dbUtil.List("SELECT MaterialID, ProductAmount, ProductDiscountAmount, UnitID FROM DocDetail " +
                                             " WHERE DocumentID=@documentId AND ShopID=@shopId", conn,
                                             new MySqlParameter("@documentId", documentId), new MySqlParameter("@shopId", shopId));
            dtResult.Columns.Add("CurrentStockInDocument", typeof(decimal));
            dtResult.Columns.Add("UpdateInDB", typeof(int));

            foreach (DataRow line in dtResult.Rows)
            {
                decimal currentStock = 0;
                for (int i = 0; i < dtStock.Rows.Count; i++)
                {
                    if (Convert.ToInt32(dtStock.Rows[i]["MaterialID"]) == Convert.ToInt32(line["MaterialID"]))
                    {
                        currentStock = ConvertMaterialAmountInStockCountToStockCountUnit(dtStock, i, "Summary");
                    }
                }
                line["CurrentStockInDocument"] = currentStock;
                line["UpdateInDB"] = currentStock != Convert.ToDecimal(line["ProductDiscountAmount"]) ? 1 : 0;
            }
            return dtResult;
        }
    }
}
