/*
 * Handles a shop's monthly stock count documents (type 7): finding, creating and filling them,
 * saving remarks, recording approvers, cancelling them, and listing their history and lines. It
 * also reads the dates of the newest count and carry-forward (type 10) documents. Throughout,
 * status 1 is open, 2 approved and 99 cancelled. StockCountMonthly carries the shop and month
 * between calls, and CheckMonthlyDocIsApprove or SaveCountData fill its DocumentId for later use;
 * SaveCountData hands the writing of lines to POSInventoryPOROModule.StockCount_AddDocDetail.
 * StockCountHistory reuses Material to read a document's lines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace InventoryStockCount
{
    /// <summary>
    /// Desc: The monthly stock count document (type 7) of a shop for the month of dateTo
    /// </summary>
    public class StockCountMonthly
    {
        public int ShopId;
        /// <summary>
        /// Set by CheckMonthlyDocIsApprove, SaveCountData and UpdateStockCount.
        /// </summary>
        public int DocumentId;
        public int DocumentStatus;
        public string Remark;
        /// <summary>
        /// Receives the message that StockCount_AddDocDetail writes when SaveCountData's document
        /// is not an open count.
        /// </summary>
        public string RefResultText;
        /// <summary>
        /// Only its year and month pick the document, except in SaveCountData, where its date
        /// becomes a new document's date.
        /// </summary>
        private DateTime dateTo;

        /// <summary>
        /// Set once; the object's month queries filter by this shop and by dateTo's month.
        /// </summary>
        public StockCountMonthly(int shopId, DateTime dateTo)
        {
            this.ShopId = shopId;
            this.dateTo = dateTo;
        }

        /// <summary>
        /// Defaults to the current month.
        /// </summary>
        public StockCountMonthly(int shopId) : this(shopId, DateTime.Today)
        {
        }

        /// <summary>
        /// Desc: Find the count document of the month that is not cancelled; true when it is approved
        /// </summary>
        public bool CheckMonthlyDocIsApprove(CDBUtil dbUtil, MySqlConnection conn)
        {
            // Ordering by status descending prefers an approved count over an open one, then the
            // newest id; cancelled (99) documents are never matched.
            DataTable dtDocument = dbUtil.List("SELECT DocumentID, DocumentStatus FROM Document WHERE ShopID=@shopId AND DocumentTypeID=7 " +
                                               " AND DocumentYear=@year AND DocumentMonth=@month AND DocumentStatus IN (1, 2) " +
                                               " ORDER BY DocumentStatus DESC, DocumentID DESC LIMIT 1", conn,
                                               new MySqlParameter("@shopId", ShopId), new MySqlParameter("@year", dateTo.Year),
                                               new MySqlParameter("@month", dateTo.Month));
            // With no row, DocumentId and DocumentStatus keep their earlier values.
            if (dtDocument.Rows.Count == 0)
            {
                return false;
            }
            DocumentId = Convert.ToInt32(dtDocument.Rows[0]["DocumentID"]);
            DocumentStatus = Convert.ToInt32(dtDocument.Rows[0]["DocumentStatus"]);
            // An open document still sets DocumentId but returns false, so false alone does not
            // tell an open document from a missing one.
            return DocumentStatus == 2;
        }

        /// <summary>
        /// Desc: Write the materials into the open count document of the month, or into a new one
        /// </summary>
        public bool SaveCountData(CDBUtil dbUtil, MySqlConnection conn, int staffId, List<Material> materialList)
        {
            // Reuses the newest open count of dateTo's month, so repeated saves within one month
            // add to the same document.
            DocumentId = OpenDocumentId(dbUtil, conn, ShopId, dateTo.Year, dateTo.Month);
            if (DocumentId == 0)
            {
                // The new header is open (status 1), dated dateTo without its time, carries the
                // Remark field, and also stores the shop id as its ProductLevelID.
                DocumentId = dbUtil.Insert("INSERT INTO Document (ShopID, DocumentTypeID, DocumentYear, DocumentMonth, " +
                    " DocumentDate, DocumentStatus, ProductLevelID, Remark, InputBy, InsertDate) " +
                    " VALUES (@shopId, 7, @year, @month, @dateTo, 1, @shopId, @remark, @staffId, NOW())", conn,
                    new MySqlParameter("@shopId", ShopId), new MySqlParameter("@year", dateTo.Year), new MySqlParameter("@month", dateTo.Month),
                    new MySqlParameter("@dateTo", dateTo.Date), new MySqlParameter("@remark", Remark), new MySqlParameter("@staffId", staffId));
            }

            // These are parallel arrays, one slot per material at the same index, as
            // StockCount_AddDocDetail takes them; an empty list still returns true once the
            // document is found or created.
            int[] materialIds = new int[materialList.Count];
            decimal[] currentAmounts = new decimal[materialList.Count];
            decimal[] countAmounts = new decimal[materialList.Count];
            int[] unitIds = new int[materialList.Count];
            for (int i = 0; i < materialList.Count; i++)
            {
                materialIds[i] = materialList[i].MaterialId;
                currentAmounts[i] = materialList[i].MaterialCurrAmount;
                countAmounts[i] = materialList[i].MaterialAmount;
                // Lines are stored in the material's large unit, the same unit whose name
                // MaterialMonthlyList reads back.
                unitIds[i] = materialList[i].MaterialUnitLargeId;
            }
            // The callee checks again that the document is an open count of this shop; on failure
            // it returns false and sets RefResultText.
            return POSInventoryPOROModule.POSInventoryPOROModule.StockCount_AddDocDetail(dbUtil, conn, DocumentId, ShopId, materialIds,
                currentAmounts, countAmounts, unitIds, true, ref RefResultText);
        }

        /// <summary>
        /// Desc: The shop's open count document of the month; 0 where there is none
        /// </summary>
        public static int OpenDocumentId(CDBUtil dbUtil, MySqlConnection conn, int shopId, int year, int month)
        {
            // Only open documents are matched, and the newest id wins when a month has more than
            // one.
            DataTable dtDocument = dbUtil.List("SELECT DocumentID FROM Document WHERE ShopID=@shopId AND DocumentTypeID=7 " +
                                               " AND DocumentYear=@year AND DocumentMonth=@month AND DocumentStatus=1 " +
                                               " ORDER BY DocumentID DESC LIMIT 1", conn,
                                               new MySqlParameter("@shopId", shopId), new MySqlParameter("@year", year),
                                               new MySqlParameter("@month", month));
            // 0 stands for none, so callers compare the result with 0.
            return dtDocument.Rows.Count > 0 ? Convert.ToInt32(dtDocument.Rows[0]["DocumentID"]) : 0;
        }

        /// <summary>
        /// Desc: Save the remark of the count document, and who updated it when
        /// </summary>
        public bool UpdateStockCount(CDBUtil dbUtil, MySqlConnection conn, int documentId, int shopId, int staffId)
        {
            // Stores the ids on this object even when no row is updated.
            DocumentId = documentId;
            ShopId = shopId;
            // Returns true when the update reports at least one row; the filter on type 7 leaves
            // other document types untouched.
            return dbUtil.Execute("UPDATE Document SET Remark=@remark, UpdateBy=@staffId, UpdateDate=NOW() " +
                                  " WHERE DocumentID=@documentId AND ShopID=@shopId AND DocumentTypeID=7", conn,
                                  new MySqlParameter("@remark", Remark), new MySqlParameter("@staffId", staffId),
                                  new MySqlParameter("@documentId", documentId), new MySqlParameter("@shopId", shopId)) > 0;
        }

        public void UpdateApproveByStockDocument(MySqlConnection conn, int year, int month, int staffId)
        {
            // Marks every approved count of that shop and month, using the ShopId set by the
            // constructor rather than a parameter.
            new CDBUtil().Execute("UPDATE Document SET ApproveBy=@staffId WHERE ShopID=@shopId AND DocumentTypeID=7 " +
                                  " AND DocumentYear=@year AND DocumentMonth=@month AND DocumentStatus=2", conn,
                                  new MySqlParameter("@staffId", staffId), new MySqlParameter("@shopId", ShopId),
                                  new MySqlParameter("@year", year), new MySqlParameter("@month", month));
        }

        /// <summary>
        /// Desc: The date of the shop's newest count document that is not cancelled
        /// </summary>
        public bool GetLastCountDate(CDBUtil dbUtil, MySqlConnection conn, int shopId, ref DateTime lastCountDate)
        {
            // A lowestStatus of 1 takes open and approved counts and skips cancelled ones.
            return NewestDocumentDate(dbUtil, conn, shopId, 7, 1, ref lastCountDate);
        }

        /// <summary>
        /// Desc: True, with its date, where the shop has an approved carry-forward document (type 10)
        /// </summary>
        public bool CheckTransferDocument(CDBUtil dbUtil, MySqlConnection conn, int shopId, ref DateTime lastTransferDate)
        {
            // A lowestStatus of 2 takes only approved documents.
            return NewestDocumentDate(dbUtil, conn, shopId, 10, 2, ref lastTransferDate);
        }

        /// <summary>
        /// Picks the latest DocumentDate whose status lies between lowestStatus and 2; with no row,
        /// the ref date stays as the caller set it.
        /// </summary>
        private static bool NewestDocumentDate(CDBUtil dbUtil, MySqlConnection conn, int shopId, int documentTypeId, int lowestStatus, ref DateTime documentDate)
        {
            DataTable dtDocument = dbUtil.List("SELECT DocumentDate FROM Document WHERE ShopID=@shopId AND DocumentTypeID=@documentTypeId " +
                                               " AND DocumentStatus BETWEEN @lowestStatus AND 2 ORDER BY DocumentDate DESC LIMIT 1", conn,
                                               new MySqlParameter("@shopId", shopId), new MySqlParameter("@documentTypeId", documentTypeId),
                                               new MySqlParameter("@lowestStatus", lowestStatus));
            if (dtDocument.Rows.Count == 0)
            {
                return false;
            }
            documentDate = Convert.ToDateTime(dtDocument.Rows[0]["DocumentDate"]);
            return true;
        }
    }

    /// <summary>
    /// One line of a count document with its material and unit data; the document fields repeat the
    /// header on every line.
    /// </summary>
    public class Material
    {
        public int DocumentTypeID;
        public string DocumentTypeIdStr;
        public int DocumentId;
        public int DocumentStatus;
        public string Remark;
        public int MaterialId;
        public string MaterialCode;
        public string MaterialName;
        public string MaterialUnitName;
        public int MaterialUnitSmallId;
        public int MaterialUnitLargeId;
        public decimal MaterialAmount;
        public decimal MaterialCurrAmount;
        public decimal ProductDiscountAmount;
        public decimal DiffAmount;
        public decimal UnitSmallAmount;

        /// <summary>
        /// Desc: The lines of a count document: MaterialAmount = count (-1 not counted), ProductDiscountAmount = system stock
        /// (count unit), DiffAmount = count - system stock, UnitSmallAmount = system stock in small units; sets Remark
        /// </summary>
        public List<Material> MaterialMonthlyList(CDBUtil dbUtil, MySqlConnection conn, int shopId, int documentId)
        {
            // The INNER JOIN on Materials drops lines whose material row is gone, and the LEFT
            // JOIN on Units leaves the unit name empty where the large unit has no row. Rows are
            // sorted by code, then by id.
            DataTable dtLines = dbUtil.List("SELECT dd.MaterialID, m.MaterialCode, m.MaterialName, m.UnitSmallID, m.UnitLargeID, m.UnitRatio, " +
                                            " u.UnitName, dd.ProductAmount, dd.ProductDiscountAmount, d.DocumentStatus, d.Remark " +
                                            " FROM Document d INNER JOIN DocDetail dd ON dd.DocumentID=d.DocumentID AND dd.ShopID=d.ShopID " +
                                            " INNER JOIN Materials m ON m.MaterialID=dd.MaterialID LEFT JOIN Units u ON u.UnitID=m.UnitLargeID " +
                                            " WHERE d.DocumentID=@documentId AND d.ShopID=@shopId ORDER BY m.MaterialCode, m.MaterialID", conn,
                                            new MySqlParameter("@documentId", documentId), new MySqlParameter("@shopId", shopId));

            List<Material> materialList = new List<Material>();
            foreach (DataRow line in dtLines.Rows)
            {
                Material material = new Material();
                material.DocumentId = documentId;
                material.DocumentStatus = Convert.ToInt32(line["DocumentStatus"]);
                material.MaterialId = Convert.ToInt32(line["MaterialID"]);
                material.MaterialCode = line["MaterialCode"].ToString();
                material.MaterialName = line["MaterialName"].ToString();
                material.MaterialUnitName = line["UnitName"].ToString();
                material.MaterialUnitSmallId = Convert.ToInt32(line["UnitSmallID"]);
                material.MaterialUnitLargeId = Convert.ToInt32(line["UnitLargeID"]);
                material.MaterialAmount = Convert.ToDecimal(line["ProductAmount"]);
                material.ProductDiscountAmount = Convert.ToDecimal(line["ProductDiscountAmount"]);
                // For example, a count of 8 against a system stock of 10 gives -2, and an
                // uncounted line (-1) against 10 gives -11.
                material.DiffAmount = material.MaterialAmount - material.ProductDiscountAmount;
                // UnitRatio converts count units to small units: a system stock of 10 with a ratio
                // of 12 gives 120.
                material.UnitSmallAmount = material.ProductDiscountAmount * Convert.ToDecimal(line["UnitRatio"]);
                materialList.Add(material);
                // Every row holds the same header remark, so the last assignment is the
                // document's; with no lines, Remark stays unchanged.
                Remark = line["Remark"].ToString();
            }
            return materialList;
        }
    }

    /// <summary>
    /// One count document header, with the staff who entered it.
    /// </summary>
    public class StockCountHistory
    {
        public int DocumentId;
        public int ShopId;
        public DateTime DocumentDate;
        public int DocumentStatus;
        public string Remark;
        public string StaffCode;
        public string StaffFirstName;
        public string StaffLastName;

        /// <summary>
        /// Desc: The shop's count documents dated in the range, whatever their status, with the staff who wrote them
        /// </summary>
        public List<StockCountHistory> stockCountMonthlyHistory(CDBUtil dbUtil, MySqlConnection conn, int shopId, DateTime dateFrom, DateTime dateTo)
        {
            // Cancelled documents are listed too, and the LEFT JOIN on Staffs gives empty staff
            // fields where InputBy has no staff row. Both bounds use only the date part, and
            // BETWEEN includes both of them.
            DataTable dtDocument = dbUtil.List("SELECT d.DocumentID, d.ShopID, d.DocumentDate, d.DocumentStatus, d.Remark, " +
                                               " s.StaffCode, s.StaffFirstName, s.StaffLastName " +
                                               " FROM Document d LEFT JOIN Staffs s ON s.StaffID=d.InputBy " +
                                               " WHERE d.ShopID=@shopId AND d.DocumentTypeID=7 AND d.DocumentDate BETWEEN @dateFrom AND @dateTo " +
                                               " ORDER BY d.DocumentDate, d.DocumentID", conn,
                                               new MySqlParameter("@shopId", shopId), new MySqlParameter("@dateFrom", dateFrom.Date),
                                               new MySqlParameter("@dateTo", dateTo.Date));

            List<StockCountHistory> historyList = new List<StockCountHistory>();
            foreach (DataRow document in dtDocument.Rows)
            {
                StockCountHistory history = new StockCountHistory();
                history.DocumentId = Convert.ToInt32(document["DocumentID"]);
                history.ShopId = Convert.ToInt32(document["ShopID"]);
                history.DocumentDate = Convert.ToDateTime(document["DocumentDate"]);
                history.DocumentStatus = Convert.ToInt32(document["DocumentStatus"]);
                history.Remark = document["Remark"].ToString();
                history.StaffCode = document["StaffCode"].ToString();
                history.StaffFirstName = document["StaffFirstName"].ToString();
                history.StaffLastName = document["StaffLastName"].ToString();
                historyList.Add(history);
            }
            return historyList;
        }

        /// <summary>
        /// Desc: The lines of a count document as MaterialMonthlyList gives them, only the counted ones unless showAll; sets Remark
        /// </summary>
        public List<Material> stockCountMonthlyHistoryDetail(CDBUtil dbUtil, MySqlConnection conn, int shopId, int documentId, bool showAll)
        {
            // A fresh Material receives the Remark, which is then copied to this history object.
            Material material = new Material();
            List<Material> materialList = material.MaterialMonthlyList(dbUtil, conn, shopId, documentId);
            Remark = material.Remark;
            if (!showAll)
            {
                // Uncounted lines carry -1 as MaterialAmount, so removing negative amounts leaves
                // only the counted lines.
                materialList.RemoveAll(line => line.MaterialAmount < 0);
            }
            return materialList;
        }
    }

    /// <summary>
    /// Holds the document to cancel and the staff recorded as its updater.
    /// </summary>
    public class CancelDocument
    {
        private int documentId;
        private int shopId;
        private int documentTypeId;
        private int staffId;

        public CancelDocument(int documentId, int shopId, int documentTypeId, int staffId)
        {
            this.documentId = documentId;
            this.shopId = shopId;
            this.documentTypeId = documentTypeId;
            this.staffId = staffId;
        }

        /// <summary>
        /// Desc: An open count document becomes cancelled (99); false where it is not open
        /// </summary>
        public bool CancelStockCountDocument(CDBUtil dbUtil, MySqlConnection conn)
        {
            // The status 1 filter leaves approved and already cancelled documents untouched; the
            // result tells whether a row matched.
            return dbUtil.Execute("UPDATE Document SET DocumentStatus=99, UpdateBy=@staffId, UpdateDate=NOW() " +
                                  " WHERE DocumentID=@documentId AND ShopID=@shopId AND DocumentTypeID=@documentTypeId AND DocumentStatus=1", conn,
                                  new MySqlParameter("@staffId", staffId), new MySqlParameter("@documentId", documentId),
                                  new MySqlParameter("@shopId", shopId), new MySqlParameter("@documentTypeId", documentTypeId)) > 0;
        }
    }

    /// <summary>
    /// Desc: Before approval, the shop's open document of the type is dated the last day of its month
    /// </summary>
    public class StockCountMonthlyFixChkEnddayBeforeApprove
    {
        /// <summary>
        /// The work runs in the constructor and touches every open document of that type for the
        /// shop, whatever its month; LAST_DAY moves, for example, the 5th of a 30-day month to the
        /// 30th.
        /// </summary>
        public StockCountMonthlyFixChkEnddayBeforeApprove(MySqlConnection conn, int shopId, int documentTypeId)
        {
            new CDBUtil().Execute("UPDATE Document SET DocumentDate=LAST_DAY(DocumentDate) WHERE ShopID=@shopId " +
                                  " AND DocumentTypeID=@documentTypeId AND DocumentStatus=1", conn,
                                  new MySqlParameter("@shopId", shopId), new MySqlParameter("@documentTypeId", documentTypeId));
        }
    }
}
