/*
 * Loads a document header, clears a document's lines, and approves a monthly stock count by
 * rolling it into the next month's opening document. Every method runs through CDBUtil on a
 * connection the caller opened. MonthlyStock finds the open count through
 * StockCountMonthly.OpenDocumentId, approves it, inserts the carry-forward header, copies the
 * count's lines into it and reads them back. These steps run in that order because each one uses
 * the id that the step before it produced.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace InventoryClass
{
    public class Document
    {
        public int DocumentTypeId;
        public int DocumentStatus;
        public DateTime DocumentDate;
        public string Remark;

        /// <summary>
        /// Desc: Load the document's row into this object; false where there is none
        /// </summary>
        public bool DocumentData(MySqlConnection conn, int documentId, int shopId)
        {
            // Matching on both document and shop keeps a document id of another shop from loading.
            DataTable dtDocument = new CDBUtil().List("SELECT DocumentTypeID, DocumentStatus, DocumentDate, Remark FROM Document " +
                                                      " WHERE DocumentID=@documentId AND ShopID=@shopId", conn,
                                                      new MySqlParameter("@documentId", documentId), new MySqlParameter("@shopId", shopId));
            // With no row, the fields keep whatever they held before, so a reused object can still
            // carry old values.
            if (dtDocument.Rows.Count == 0)
            {
                return false;
            }
            DocumentTypeId = Convert.ToInt32(dtDocument.Rows[0]["DocumentTypeID"]);
            DocumentStatus = Convert.ToInt32(dtDocument.Rows[0]["DocumentStatus"]);
            DocumentDate = Convert.ToDateTime(dtDocument.Rows[0]["DocumentDate"]);
            Remark = dtDocument.Rows[0]["Remark"].ToString();
            return true;
        }
    }

    public class DocDetail
    {
        public void clearDocDetail(MySqlConnection conn, int documentId, int shopId)
        {
            // Deletes every line of the document, whatever its status; the document row itself
            // stays.
            new CDBUtil().Execute("DELETE FROM DocDetail WHERE DocumentID=@documentId AND ShopID=@shopId", conn,
                                  new MySqlParameter("@documentId", documentId), new MySqlParameter("@shopId", shopId));
        }
    }
}

namespace InventoryClass.pRoMiSeInventory
{
    public class InvClass
    {
        /// <summary>
        /// Desc: Approve the shop's open stock count document of the month (status 2, remark) and write the approved
        /// carry-forward document (type 10) of the next month, whose lines carry each material's count, or its system
        /// stock where it was not counted; rsReport = those lines. False with resultText where there is nothing to approve.
        /// langId, isMonthly and materialFilter are not used here.
        /// </summary>
        public bool MonthlyStock(ref string resultText, ref DataTable rsReport, int langId, int shopId, int month, int year,
            bool isMonthly, string materialFilter, int productLevelId, int staffId, string remark, MySqlConnection conn)
        {
            CDBUtil dbUtil = new CDBUtil();
            int countDocumentId = InventoryStockCount.StockCountMonthly.OpenDocumentId(dbUtil, conn, shopId, year, month);
            // OpenDocumentId returns 0 when the shop has no open (status 1) count for that month,
            // so an approved or cancelled count is never approved again.
            if (countDocumentId == 0)
            {
                resultText = "No open stock count document of " + month + "/" + year + " for shop " + shopId;
                return false;
            }

            // A null remark is sent as DBNull, and IFNULL then keeps the remark already stored.
            dbUtil.Execute("UPDATE Document SET DocumentStatus=2, Remark=IFNULL(@remark, Remark), UpdateBy=@staffId, UpdateDate=NOW() " +
                           " WHERE DocumentID=@documentId", conn,
                           new MySqlParameter("@remark", (object)remark ?? DBNull.Value), new MySqlParameter("@staffId", staffId),
                           new MySqlParameter("@documentId", countDocumentId));

            // The carry-forward belongs to the following month: month 12 of a year gives month 1
            // of the next year, and the document is dated the first of that month.
            DateTime nextMonth = new DateTime(year, month, 1).AddMonths(1);
            // The new document is approved at once (status 2) and points back to the count through
            // DocumentIDRef. The same staff id is recorded as both the one who entered it and the
            // one who approved it.
            int transferDocumentId = dbUtil.Insert("INSERT INTO Document (ShopID, DocumentTypeID, DocumentYear, DocumentMonth, DocumentDate, " +
                " DocumentStatus, DocumentIDRef, DocIDRefShopID, ProductLevelID, InputBy, ApproveBy, InsertDate, UpdateDate) " +
                " VALUES (@shopId, 10, @year, @month, @documentDate, 2, @documentIdRef, @shopId, @productLevelId, @staffId, @staffId, NOW(), NOW())", conn,
                new MySqlParameter("@shopId", shopId), new MySqlParameter("@year", nextMonth.Year), new MySqlParameter("@month", nextMonth.Month),
                new MySqlParameter("@documentDate", nextMonth), new MySqlParameter("@documentIdRef", countDocumentId),
                new MySqlParameter("@productLevelId", productLevelId), new MySqlParameter("@staffId", staffId));

            // A line counted as -1 (not counted) carries its system stock instead: ProductAmount
            // -1 with ProductDiscountAmount 12 copies 12, while a count of 8 copies 8.
            dbUtil.Execute("INSERT INTO DocDetail (DocumentID, ShopID, MaterialID, UnitID, ProductAmount) " +
                           " SELECT @transferDocumentId, ShopID, MaterialID, UnitID, IF(ProductAmount >= 0, ProductAmount, ProductDiscountAmount) " +
                           " FROM DocDetail WHERE DocumentID=@documentId AND ShopID=@shopId", conn,
                           new MySqlParameter("@transferDocumentId", transferDocumentId), new MySqlParameter("@documentId", countDocumentId),
                           new MySqlParameter("@shopId", shopId));
            rsReport = dbUtil.List("SELECT MaterialID, UnitID, ProductAmount FROM DocDetail WHERE DocumentID=@transferDocumentId", conn,
                                   new MySqlParameter("@transferDocumentId", transferDocumentId));
            return true;
        }
    }
}
