/*
 * Serves AJAX requests for a shop's monthly stock count. The action parameter picks a handler that
 * loads, saves, edits, approves, cancels or lists count documents, and each handler writes a JSON
 * body to the response. Each request opens one MySQL connection in Page_Load and closes it in
 * Page_Unload. Numbers and dates are formatted with the culture built from langId. Handlers that
 * build a document from live stock must fill dtStockCountColumn and then dtStockCountData before
 * SaveStockCountMaterial or the row writer reads them. Approval goes through MonthlyStock under an
 * application-wide lock, and only after the transfer and pending-document checks pass.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Script.Serialization;
using System.IO;
using System.Globalization;
using MySql.Data.MySqlClient;
using System.Text;
using System.Collections.Generic;

using POSMySQL.POSControl;

using POSInventoryStockCardModule;
using pRoMiSeLanguage;
using pRoMiSeUtil;
using ClsWebInventory;
using LoggingErrorMessage;
using InventoryClass;
using InventoryClass.pRoMiSeInventory;
using InventoryStockCount;
using POSInventoryPOROModule;
using POSDBSQLFront;

public partial class Inventory_DataXML_MonthlyStockDataXML : System.Web.UI.Page
{
    /// <summary>
    /// Database helper passed into almost every library call, so all queries in a request share it
    /// with conn.
    /// </summary>
    private CDBUtil dbUtil = new CDBUtil();
    /// <summary>
    /// Replaced in Page_Load by the connection from EstablishConnection; every query helper in this
    /// page runs on it, and Page_Unload closes it.
    /// </summary>
    private MySqlConnection conn = new MySqlConnection();
    /// <summary>
    /// Column layout from StockCountColumn; GetMonthlyStockData passes it in, so it must be loaded
    /// first.
    /// </summary>
    private DataTable dtStockCountColumn = new DataTable();
    /// <summary>
    /// Current stock rows for the shop and month. GetMonthlyStockData fills it, and
    /// SaveStockCountMaterial and the parameterless GenerateXMLData read it. Until it is filled it
    /// has no rows.
    /// </summary>
    private DataTable dtStockCountData = new DataTable();
    /// <summary>
    /// Language id from the request; it selects the number/date format and the DocumentType names
    /// in GetNotApproveDocument. It stays 1 if parsing fails before assignment.
    /// </summary>
    private int langId = 1;
    /// <summary>
    /// Invariant culture for machine-read values such as the "yyyy" year strings and the CancelDate
    /// timestamp, so they do not change with the user's language.
    /// </summary>
    private System.IFormatProvider dateProvider = CultureInfo.InvariantCulture;
    /// <summary>
    /// Filled by FormatParam with the quantity and date formats that every JSON writer uses for
    /// display strings.
    /// </summary>
    private FormatClass formatClass = new FormatClass();
    private UtilityFunction posUtil = new UtilityFunction();
    /// <summary>
    /// Built from formatClass.CultureString after FormatParam runs. If the connection block throws
    /// first, it stays null.
    /// </summary>
    private System.Globalization.CultureInfo culture;
    /// <summary>
    /// Set only by AutoTransferStock; it makes SaveStockCountMaterial store the current stock as
    /// the counted amount instead of the -1 placeholder.
    /// </summary>
    private bool ISAUTOTRANSFER = false;
    /// <summary>
    /// Holds the document id that SaveCountData reports, so callers of SaveStockCountMaterial can
    /// read the newly created document id.
    /// </summary>
    private int DOCUMENTID = 0;

    protected void Page_Load(object sender, EventArgs e)
    {
        // Request.Params covers both the query string and form fields, so the client may send the
        // action either way.
        string action = Request.Params["action"];

        if (action != "")
        {
            // --- Establish connection to the database ---
            try
            {
                conn = dbUtil.EstablishConnection();

                // Formats depend on language, so langId must be read before FormatParam fills
                // formatClass.
                langId = Convert.ToInt32(Request.Params["langId"]);
                posUtil.FormatParam(ref formatClass, langId, conn);

                culture = new System.Globalization.CultureInfo(formatClass.CultureString);
            }
            catch (Exception dbException)
            {
                LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(Server.MapPath("../../LogFiles") + System.IO.Path.DirectorySeparatorChar, "StockCountMonthly", "PageLoad", dbException.ToString());
            }

            // Any action not listed, including a missing one, matches no case, and the response
            // stays empty.
            switch (action)
            {
                case "load":
                    LoadData();
                    break;

                case "save":
                    SaveData();
                    break;

                case "approve":
                    ApproveDocument();
                    break;

                case "autoTransfer":
                    AutoTransferStock();
                    break;

                case "history":
                    StockCountHistory();
                    break;

                case "historyDetail":
                    StockCountHistoryDetail();
                    break;

                case "getCountDate":
                    GetCountDate();
                    break;

                case "cancelDocument":
                    CancelDocument();
                    break;

                case "pageChange":
                    GenerateXMLData();
                    break;

                case "updateStockCount":
                    UpdateStockCount();
                    break;
            }
        }
    }

    protected void Page_Unload(object sender, EventArgs e)
    {
        // Closes the connection this request opened, after whichever handler ran.
        conn.Close();
    }

    /// <summary>
    /// Desc: Re calculate stock count of the monthly stock count document
    /// </summary>
    /// <param name="invId"></param>
    /// <param name="documentId"></param>
    /// <param name="staffId"></param>
    public void RecalculateStockCount(int invId, int documentId, int staffId)
    {
        // The month comes from cMonth and cYear in the request, not from the document. The range
        // runs from day 1 to the month's last day; for example, cMonth 2 in a leap year gives day
        // 29.
        int curMonth = System.Convert.ToInt32(Request.Params["cMonth"]);
        int curYear = System.Convert.ToInt32(Request.Params["cYear"]);
        DateTime dateFrom = new DateTime(curYear, curMonth, 1);
        DateTime dateTo = new DateTime(curYear, curMonth, DateTime.DaysInMonth(curYear, curMonth));

        InventoryStockCount.StockCountMonthly stockCountMonthly = new InventoryStockCount.StockCountMonthly(invId, dateTo);

        int[] materialIds;
        decimal[] currentStockInDocument;
        decimal[] countAmounts;
        int[] unitIds;

        bool recalculateFromMaterialMonthlyList = false;
        if (recalculateFromMaterialMonthlyList)
        {
            Material recalMat = new Material();
            recalMat.DocumentTypeID = 7;
            recalMat.DocumentTypeIdStr = "22,23";
            List<Material> existingMaterialMonthlyList = recalMat.MaterialMonthlyList(dbUtil, conn, invId, documentId);

            GetMonthlyStockCountColumn();
            GetMonthlyStockData(dateFrom, dateTo, documentId);

            materialIds = new int[dtStockCountData.Rows.Count];
            currentStockInDocument = new decimal[dtStockCountData.Rows.Count];
            countAmounts = new decimal[dtStockCountData.Rows.Count];
            unitIds = new int[dtStockCountData.Rows.Count];

            for (int i = 0; i < dtStockCountData.Rows.Count; i++)
            {
                try
                {
                    for (int j = 0; j < existingMaterialMonthlyList.Count; j++)
                    {
                        if (Convert.ToInt32(dtStockCountData.Rows[i]["MaterialID"]) == existingMaterialMonthlyList[j].MaterialId)
                        {
                            materialIds[i] = existingMaterialMonthlyList[j].MaterialId;
                            currentStockInDocument[i] = StockCardModule.ConvertMaterialAmountInStockCountToStockCountUnit(dtStockCountData, i, "Summary");
                            countAmounts[i] = existingMaterialMonthlyList[j].MaterialAmount >= 0 ? existingMaterialMonthlyList[j].MaterialAmount : -1;
                            unitIds[i] = existingMaterialMonthlyList[j].MaterialUnitLargeId;
                        }
                    }
                }
                catch (Exception recalException)
                {
                    LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(Server.MapPath("../../LogFiles/"), "MonthlyStockDataXML.aspx", "Recalculate Stockcount", recalException.Message);
                }
            }
        }
        else
        {
            // Starts with empty arrays and grows them by one slot for each row to update, so the
            // four arrays stay index-aligned per material.
            materialIds = new int[0];
            currentStockInDocument = new decimal[0];
            countAmounts = new decimal[0];
            unitIds = new int[0];

            // Compares the stock in the database with the stock recorded in document documentId
            // for the month. Rows flagged UpdateInDB = 1 are the ones whose stored figures must be
            // rewritten.
            DataTable dtRecalculate = StockCardModule.CompareCurrentStockInDBAndStockCountForMonthlyStockDocument(this.dbUtil, this.conn, documentId, invId, invId, dateFrom, dateTo, "1");
            for (int i = 0; i < dtRecalculate.Rows.Count; i++)
            {
                if (int.Parse(dtRecalculate.Rows[i]["UpdateInDB"].ToString()) == 1)
                {
                    Array.Resize(ref materialIds, materialIds.Length + 1);
                    Array.Resize(ref currentStockInDocument, currentStockInDocument.Length + 1);
                    Array.Resize(ref countAmounts, countAmounts.Length + 1);
                    Array.Resize(ref unitIds, unitIds.Length + 1);

                    materialIds[materialIds.Length - 1] = int.Parse(dtRecalculate.Rows[i]["MaterialID"].ToString());
                    currentStockInDocument[currentStockInDocument.Length - 1] = decimal.Parse(dtRecalculate.Rows[i]["CurrentStockInDocument"].ToString());
                    // A negative counted amount becomes -1, the placeholder used throughout this
                    // page for "not counted". For example, -0.5 becomes -1, while 0 and 3 are
                    // kept.
                    countAmounts[countAmounts.Length - 1] = decimal.Parse(dtRecalculate.Rows[i]["ProductAmount"].ToString()) >= 0 ? decimal.Parse(dtRecalculate.Rows[i]["ProductAmount"].ToString()) : -1;
                    unitIds[unitIds.Length - 1] = int.Parse(dtRecalculate.Rows[i]["UnitID"].ToString());
                }
            }
        }

        // All changed rows are written in one batch call. A failure is only logged: the caller
        // goes on to approve or load without knowing about it.
        if (materialIds.Length > 0)
        {
            string resultText = "";
            if (!POSInventoryPOROModule.POSInventoryPOROModule.StockCount_AddDocDetail(this.dbUtil, this.conn, 
                documentId, invId, materialIds, currentStockInDocument, countAmounts, unitIds, true, ref resultText))
            {
                LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(Server.MapPath("../../LogFiles/"), "MonthlyStockDataXML.aspx", "Recalculate Stockcount", resultText);
            }
        }
    }


    protected void GetCountDate()
    {
        // Reports where the shop's counting stands, so the client can choose the month to work on.
        int invId = System.Convert.ToInt32(Request.Params["invId"]);
        StockCountMonthly stockMonthly = new StockCountMonthly(invId, DateTime.Now);
        stockMonthly.ShopId = invId;
        DateTime lastCountDate = DateTime.Now;
        DateTime lastTransferDate = DateTime.Now;
        // Both calls return whether a record exists and, through ref, its date. Each date keeps
        // DateTime.Now when none is found.
        bool checkLastCount = stockMonthly.GetLastCountDate(dbUtil, conn, invId, ref lastCountDate);
        bool checkTransferDocument = stockMonthly.CheckTransferDocument(dbUtil, conn, invId, ref lastTransferDate);

        StringBuilder sb = new StringBuilder();
        if (checkLastCount == true)
        {
            // When an approved transfer exists, lastCountMonth and lastCountYear come from the
            // transfer date, not the last count date.
            if (checkTransferDocument == true)
            {
                sb.Append("{\"isLastCount\":\"1\", \"isTransfer\":\"1\", \"lastTransfer\":\"" + lastTransferDate.ToString(formatClass.FullDateFormat, culture) + "\", \"lastCountMonth\":\"" + string.Format("{0:0}", lastTransferDate.Month) + "\", \"lastCountYear\":\"" + lastTransferDate.ToString("yyyy", dateProvider) + "\"}");
            }
            else
            {
                sb.Append("{\"isLastCount\":\"1\", \"isTransfer\":\"0\", \"lastTransfer\":\"-\", \"lastCountMonth\":\"" + string.Format("{0:0}", lastCountDate.Month) + "\", \"lastCountYear\":\"" + lastCountDate.ToString("yyyy", dateProvider) + "\"}");
            }
        }
        else
        {
            // With no previous count, the client is pointed at the month before today. Run in
            // month 1, AddMonths(-1) gives month 12 of the previous year.
            sb.Append("{\"isLastCount\":\"0\", \"isTransfer\":\"0\", \"lastTransfer\":\"-\",\"lastCountMonth\":\"" + new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day).AddMonths(-1).Month + "\", \"lastCountYear\":\"" + new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day).AddMonths(-1).ToString("yyyy", dateProvider) + "\"}");
        }

        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(sb.ToString());
    }


    protected void StockCountHistoryDetail()
    {
        bool showAll = false;
        // Status 2 asks the history call for all material rows (showAll). Any other status asks
        // for the filtered set.
        int documentStatus = int.Parse(Request.Params["documentStatus"]);

        if (documentStatus == 2)
        {
            showAll = true;
        }
        else
        {
            showAll = false;
        }

        int invId = int.Parse(Request.Params["invId"]);
        int documentId = System.Convert.ToInt32(Request.Params["documentId"]);

        Material material = new Material();
        material.DocumentTypeID = 7;
        material.DocumentTypeIdStr = "22,23";
        StockCountHistory stockCountHistory = new StockCountHistory();
        List<Material> stockCountMonthlyHistoryDetailList = stockCountHistory.stockCountMonthlyHistoryDetail(dbUtil, conn, invId, documentId, showAll);
        // The stored remark and this document's id and status are sent with the rows, so the
        // client can tell which document it is viewing.
        GenerateXMLData(stockCountMonthlyHistoryDetailList, stockCountHistory.Remark, documentId, documentStatus);
    }

    protected void StockCountHistory()
    {
        // dateFrom and dateTo hold day-of-month numbers here. Together with the month and year
        // parameters they build the inclusive range passed to the history query.
        int dateFrom = int.Parse(Request.Params["dateFrom"]);
        int monthFrom = int.Parse(Request.Params["monthFrom"]);
        int yearFrom = int.Parse(Request.Params["yearFrom"]);

        int dateTo = int.Parse(Request.Params["dateTo"]);
        int monthTo = int.Parse(Request.Params["monthTo"]);
        int yearTo = int.Parse(Request.Params["yearTo"]);

        DateTime fromDate = new DateTime(yearFrom, monthFrom, dateFrom);
        DateTime toDate = new DateTime(yearTo, monthTo, dateTo);

        int invId = int.Parse(Request.Params["invId"]);

        StockCountHistory stockHist = new StockCountHistory();
        List<StockCountHistory> stockCountHistoryList = stockHist.stockCountMonthlyHistory(dbUtil, conn, invId, fromDate, toDate);
        // Looks up the transfer date and approving staff for each history row while writing the
        // JSON.
        GenerateHistoryXMLData(stockCountHistoryList);
    }

    /// <summary>
    /// Desc: Auto Transfer Stock When End Of Month
    /// </summary>
    protected void AutoTransferStock()
    {
        // Mark as Auto Transfer Stock.
        ISAUTOTRANSFER = true;
        // Each stage stores its name here before it runs, so the catch block can log which stage
        // threw.
        string errorAt = "";
        string errorText = "";
        int invId = int.Parse(Request.Params["invId"]);
        int staffId = int.Parse(Request.Params["StaffID"]);

        int curMonth = System.Convert.ToInt32(Request.Params["cMonth"]);
        int curYear = System.Convert.ToInt32(Request.Params["cYear"]);
        int documentId = int.Parse(Request.Params["documentId"]);

        try
        {
            // Check Transfer Document
            errorAt = "CheckTransferDocument";

            // The month is already closed when the following month has an approved type-10
            // document. In that case the response is approve -2 and nothing is changed.
            if (this.CheckTransferDocument(invId, curYear, curMonth) == false)
            {
                DateTime dateFrom = new DateTime(curYear, curMonth, 1);
                DateTime dateTo = new DateTime(curYear, curMonth, DateTime.DaysInMonth(curYear, curMonth));
                StringBuilder sb = new StringBuilder("{");

                // Get Monthly Stock Count Column
                errorAt = "GetMonthlyStockColumn";
                this.GetMonthlyStockCountColumn();

                // Get Monthly Stock Count Data
                errorAt = "GetMonthlyStockData";
                // Zero as docID means the live-stock query is used, not the one tied to an
                // existing document.
                this.GetMonthlyStockData(dateFrom, dateTo, 0);

                // With no stock rows nothing is saved or approved, and the response body is just
                // "{}".
                if (dtStockCountData.Rows.Count > 0)
                {
                   // Save Stock Count Material
                   DocDetail docDetail = new DocDetail();
                   // Removes any existing detail rows of the requested document before saving, so
                   // the new snapshot does not stack on old lines.
                   docDetail.clearDocDetail(conn, documentId, invId);
                   errorAt = "SaveStockCountMaterial";
                   // Because ISAUTOTRANSFER is true, every material is saved with its current
                   // stock as the counted amount. DOCUMENTID then holds the saved document's id.
                   this.SaveStockCountMaterial();
                   
                   Document doc = new Document();
                   doc.DocumentData(conn, DOCUMENTID, invId);

                   errorAt = "MonthlyStock";
                    // MonthlyStock reads invId, StaffID, cYear, cMonth and remark from the request
                    // again, so they must match the values used above.
                    if (MonthlyStock() == true)
                    {
                        sb.Append("\"approve\":\"1\", \"mesg\":\"อนุมัติการนับสต๊อก เรียบร้อย\"");
                    }
                    else
                    {
                        sb.Append("\"approve\":\"0\", \"mesg\":\"ไม่สามารถ อนุมัติการนับสต๊อก ได้ \"");
                    }
               }

                sb.Append("}");

                Response.Clear();
                Response.ContentType = "application/json";
                Response.Write(sb.ToString());
            }
            else
            {
                Response.Clear();
                Response.ContentType = "application/json";
                Response.Write("{\"approve\":\"-2\", \"mesg\":\"มีการยกยอดสต๊อกของสาขานี้แล้ว\"}");
            }
        }
        catch (Exception ex)
        {
            // The error is written both to the database error table and to the log file, prefixed
            // with the stage name.
            errorText = errorAt + " : " + ex.ToString();
            POSUtilSQL.InsertErrorDetail(dbUtil, conn, errorText);
            LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(Server.MapPath("../../LogFiles") + System.IO.Path.DirectorySeparatorChar, "AutoTransferStock", "AutoTransferStock", errorText);

            Response.Clear();
            Response.ContentType = "application/json";
            // The exception text is JavaScript-string-encoded so that it does not break the JSON
            // string it is placed in.
            Response.Write("{\"approve\":\"0\", \"mesg\":\"ไม่สามารถ อนุมัติการนับสต๊อก ได้" + HttpUtility.JavaScriptStringEncode(ex.ToString()) +"\"}");
        }
    }

    /// <summary>
    /// Approval order: reject if the month is already transferred (-2); reject if stock-moving
    /// documents are still pending (-3); reject if the month has not ended (99); otherwise
    /// recalculate and approve (1 or 0).
    /// </summary>
    protected void ApproveDocument()
    {
       
        int invId = int.Parse(Request.Params["invId"]);
        int staffId = int.Parse(Request.Params["StaffID"]);

        int documentId = int.Parse(Request.Params["documentId"]);
       
        int curYear = int.Parse(Request.Params["cYear"]);
        int curMonth = int.Parse(Request.Params["cMonth"]);

        if (this.CheckTransferDocument(invId, curYear, curMonth) == false)
        {
            string NotApproveDocTypeName = "";
            // On failure, NotApproveDocTypeName comes back holding the comma-separated names of
            // the pending document types, which are then built into a localized message.
            if (CanApproveTransferStock(invId, curYear, curMonth, ref NotApproveDocTypeName) == false)
            {
                NotApproveDocTypeName = GetAlertTextForNotApproveDocument(NotApproveDocTypeName);
                Response.Clear();
                Response.ContentType = "application/json";
                Response.Write("{\"approve\":\"-3\", \"mesg\":\"" + NotApproveDocTypeName + "\"}");
            }
            else
            {
                DateTime dateTo = new DateTime(curYear, curMonth, System.DateTime.DaysInMonth(curYear, curMonth));
                StringBuilder sb = new StringBuilder("{");

                // The comparison is strict, so approval is possible only from the day after the
                // month's last day. For a 30-day month, day 30 still gets 99, and LoadData already
                // allows viewing on that day.
                if (System.DateTime.Today > dateTo)
                {
                    // Brings the document's stored stock figures in line with the current database
                    // before they are finalized.
                    RecalculateStockCount(invId, documentId, staffId);

                    // Check end day before approve because it is checked only once when saving doc detail
                    StockCountMonthlyFixChkEnddayBeforeApprove monthlyChkEnd = new StockCountMonthlyFixChkEnddayBeforeApprove(this.conn, invId, 7);

                    DateTime lastCountDate = DateTime.Now;
                    StockCountMonthly lastCountMonthly = new StockCountMonthly(invId, DateTime.Now);
                    lastCountMonthly.ShopId = invId;
                    lastCountMonthly.DocumentStatus = 1;
                    lastCountMonthly.GetLastCountDate(dbUtil, conn, invId, ref lastCountDate);

                    // Approve Stock Count Monthly
                    Document doc = new Document();
                    // Loads the header of the requested document before MonthlyStock finalizes the
                    // month for this shop.
                    doc.DocumentData(conn, documentId, invId);
                    if (MonthlyStock() == true)
                    {
                        sb.Append("\"approve\":\"1\", \"mesg\":\"อนุมัติการนับสต๊อก เรียบร้อย\"");
                    }
                    else
                    {
                        sb.Append("\"approve\":\"0\", \"mesg\":\"ไม่สามารถ อนุมัติการนับสต๊อก ได้ \"");
                    }
                }
                else
                {
                    sb.Append("\"approve\":\"99\", \"mesg\":\"ไม่สามารถ อนุมัติการนับสต๊อก ได้ \"");
                }


                sb.Append("}");

                Response.Clear();
                Response.ContentType = "application/json";
                Response.Write(sb.ToString());
            }
        }
        else
        {
            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write("{\"approve\":\"-2\", \"mesg\":\"มีการยกยอดสต๊อกของสาขานี้แล้ว\"}");
        }
    }

    protected void UpdateStockCount()
    {
        // Saves a single material's counted amount from the grid and returns formatted count and
        // difference strings for that row.
        int invId = int.Parse(Request.Params["invId"]);
        int staffId = int.Parse(Request.Params["StaffID"]);
        int documentId = int.Parse(Request.Params["documentId"]);

        int materialId = int.Parse(Request.Params["materialId"]);
        decimal summaryAmount = decimal.Parse(Request.Params["summaryAmount"]);
        decimal countAmount = decimal.Parse(Request.Params["countAmount"]);
        Int32 unitLargeId = int.Parse(Request.Params["unitLargeId"]);

        string resultText = "";
        try
        {
            // A negative count is stored as 0, so this path never saves the -1 "not counted"
            // placeholder.
            if (countAmount < 0)
            {
                countAmount = 0;
            }
        }
        catch
        {
        }

        // This overload takes one material's values, where RecalculateStockCount passes arrays.
        if (POSInventoryPOROModule.POSInventoryPOROModule.StockCount_AddDocDetail(this.dbUtil, this.conn, 
            documentId, invId, materialId, summaryAmount, countAmount, unitLargeId, true, ref resultText))
        {
            string diffAmountStr = (0).ToString(formatClass.MaterialQtyFormat, culture);

            // Difference means counted minus system amount. A count of 8 against a summary of 10
            // gives -2, which is wrapped in a span; 12 gives "+2"; equal amounts keep the
            // formatted zero.
            decimal diffAmount = countAmount - summaryAmount;

            if (diffAmount < 0)
            {
                diffAmountStr = "<span>" + diffAmount.ToString(formatClass.MaterialQtyFormat, culture) + "</span>";
            }
            else if (diffAmount > 0)
            {
                diffAmountStr = "+" + diffAmount.ToString(formatClass.MaterialQtyFormat, culture);
            }

            StringBuilder sb = new StringBuilder("{");
            sb.Append("\"update_status\":1,");
            sb.Append("\"countAmount\":\"" + countAmount.ToString(formatClass.MaterialQtyFormat, culture)
                                + "\", \"diffAmount\":\"" + diffAmountStr + "\"");
            sb.Append("}");

            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write(sb);
         }
        else
        {
            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write("{\"update_status\":0}");
        }
    }

    /// <summary>
    /// Turns dtStockCountData into Material entries and saves them as a monthly count document. It
    /// requires GetMonthlyStockCountColumn and GetMonthlyStockData to run first.
    /// </summary>
    protected void SaveStockCountMaterial()
    {
        string autoCount = "0";// autoCount flag identifies an auto count
        try
        {
            // A missing parameter gives null here, not an exception. Null is unequal to "1", so
            // the entries then get the -1 placeholder unless ISAUTOTRANSFER is set.
            autoCount = Request.Params["autoCount"];
        }
        catch (Exception ex)
        {
        }

        // Read once before the loop. With setting 0, negative stock is saved as 0; any other value
        // keeps negatives.
        int setForwardStockType = CheckForwardStockType();
        List<Material> materialList = new List<Material>();

        decimal summaryAmount = 0;
        for (int i = 0; i < dtStockCountData.Rows.Count; i++)
        {
            // Converts the row's Summary into the stock count unit, so amounts match the
            // UnitLargeID saved with each entry.
            summaryAmount = StockCardModule.ConvertMaterialAmountInStockCountToStockCountUnit(dtStockCountData, i, "Summary");
            if (setForwardStockType == 0) // Default
            {
                summaryAmount = summaryAmount < 0 ? 0 : summaryAmount;
            }
            
            Material material = new Material();
            material.MaterialId = int.Parse(dtStockCountData.Rows[i]["MaterialID"].ToString());
            // The counted amount is the current stock for an auto count or auto transfer.
            // Otherwise it is -1, so the client shows the row as not yet counted. For example, a
            // summary of 5 without either flag saves MaterialAmount -1 and MaterialCurrAmount 5.
            material.MaterialAmount = autoCount == "1" ? summaryAmount : ISAUTOTRANSFER == true ? summaryAmount : -1;
            material.MaterialCurrAmount = summaryAmount;
            material.MaterialUnitLargeId = int.Parse(dtStockCountData.Rows[i]["UnitLargeID"].ToString());

            materialList.Add(material);
        }

        string remark = "";

        if (Request.Params.Get("remark") != null)
        {
            remark = Request.Params["remark"];
            // Only apostrophes are removed from the remark on this path. SaveData also strips
            // double quotes and tabs.
            remark = remark.Replace("'", string.Empty);
        }
        int invId = int.Parse(Request.Params["invId"]);
        int staffId = int.Parse(Request.Params["StaffID"]);
        int curMonth = System.Convert.ToInt32(Request.Params["cMonth"]);
        int curYear = System.Convert.ToInt32(Request.Params["cYear"]);

        DateTime dateFrom = new DateTime(curYear, curMonth, 1);
        DateTime dateTo = new DateTime(curYear, curMonth, System.DateTime.DaysInMonth(curYear, curMonth));

        InventoryStockCount.StockCountMonthly stockCountMonthly = new InventoryStockCount.StockCountMonthly(invId, dateTo);
        stockCountMonthly.Remark = remark;

        bool result = stockCountMonthly.SaveCountData(dbUtil, conn, staffId, materialList);
        // Copied out so callers can read the id of the newly saved document after this method
        // returns.
        DOCUMENTID = stockCountMonthly.DocumentId;

        if (result == false)
        {
            LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(Server.MapPath("../../LogFiles/"), "MonthlyStockDataXML.aspx", "SaveCountData", stockCountMonthly.RefResultText);
            Response.Clear();
            Response.ContentType = "application/json";
            // The client gets a save 0 body pointing at the log file path. The logged text is the
            // library's RefResultText.
            Response.Write("{\"save\":\"0\", \"mesg\":\"Error! ไม่สามารถทำการบันทึกข้อมูลได้\", \"logPath\":\"../../LogFiles/MonthlyStockDataXML.txt\"}");
        }
    }

    /// <summary>
    /// Saves the header edits, currently the remark, of an existing monthly document and echoes
    /// back its id and shop.
    /// </summary>
    protected void SaveData()
    {
        int invId = int.Parse(Request.Params["invId"]);
        int staffId = int.Parse(Request.Params["StaffID"]);
        int documentId = int.Parse(Request.Params["documentId"]);
        string remark = "";

        if (Request.Params.Get("remark") != null)
        {
            // Double quotes, apostrophes and tabs are removed, so the remark can later be placed
            // inside hand-built JSON strings.
            remark = Request.Params["remark"].Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim();
        }
        int curMonth = System.Convert.ToInt32(Request.Params["cMonth"]);
        int curYear = System.Convert.ToInt32(Request.Params["cYear"]);

        DateTime dateFrom = new DateTime(curYear, curMonth, 1);
        DateTime dateTo = new DateTime(curYear, curMonth, System.DateTime.DaysInMonth(curYear, curMonth));

        InventoryStockCount.StockCountMonthly stockCountMonthly = new InventoryStockCount.StockCountMonthly(invId, dateTo);

        stockCountMonthly.Remark = remark;

        // When this returns false, no body is written and the client receives an empty response.
        if (stockCountMonthly.UpdateStockCount(dbUtil, conn, documentId, invId, staffId))
        {
            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write("{\"save\":\"1\", \"documentId\":\"" + stockCountMonthly.DocumentId + "\", \"shopId\":\"" + stockCountMonthly.ShopId + "\"}");
        }
    }

    /// <summary>
    /// Opens the monthly count screen. Before the month ends it answers lastdayOfMonth false; once
    /// approved it answers with a read-only notice. An existing document is recalculated and
    /// returned; otherwise a new document is created from current stock.
    /// </summary>
    protected void LoadData()
    {
        int invId = int.Parse(Request.Params["invId"]);
        int staffId = int.Parse(Request.Params["StaffID"]);
        int curMonth = System.Convert.ToInt32(Request.Params["cMonth"]);
        int curYear = System.Convert.ToInt32(Request.Params["cYear"]);

        DateTime dateFrom = new DateTime(curYear, curMonth, 1);
        DateTime dateTo = new DateTime(curYear, curMonth, DateTime.DaysInMonth(curYear, curMonth));

        List<Dictionary<string, object>> penddingDocumentTypesInMonth = new List<Dictionary<string, object>>();

        if (penddingDocumentTypesInMonth.Count == 0)
        {
            InventoryStockCount.StockCountMonthly stockCountMonthly = new InventoryStockCount.StockCountMonthly(invId, dateTo);
            InventoryStockCount.Material material = new Material();
            material.DocumentTypeID = 7;
            material.DocumentTypeIdStr = "22,23";
            
            // Tells whether this month's document is already approved. DocumentId is read from the
            // same object afterwards, and zero leads to the branch that builds a new document.
            bool approveResult = stockCountMonthly.CheckMonthlyDocIsApprove(dbUtil, conn);
            // Check end day of month
            if (System.DateTime.Today >= dateTo)
            {
                
                // Check if transfered
                if (approveResult == false)
                {
                    // Check if empty document id
                    if (stockCountMonthly.DocumentId != 0)
                    {
                        if (approveResult == false)
                        {
                            // Refreshes the stored system amounts of the open document so the grid
                            // shows current stock against saved counts.
                            RecalculateStockCount(invId, stockCountMonthly.DocumentId, staffId);
                        }
                        
                        List<Material> existingMaterialMonthlyList = material.MaterialMonthlyList(dbUtil, conn, invId, stockCountMonthly.DocumentId);
                        GenerateXMLData(existingMaterialMonthlyList, material.Remark, stockCountMonthly.DocumentId, stockCountMonthly.DocumentStatus);
                    }
                    else
                    {
                            // Check if empty stock
                        GetMonthlyStockCountColumn();
                        GetMonthlyStockData(dateFrom, dateTo, 0);

                        if (dtStockCountData.Rows.Count > 0)
                        {
                            // Creates the document from current stock with every material marked
                            // -1 (not counted), unless autoCount is "1". Its id is then taken from
                            // DOCUMENTID.
                            SaveStockCountMaterial();
                            stockCountMonthly.DocumentId = DOCUMENTID;

                            List<Material> existingMaterialMonthlyList = material.MaterialMonthlyList(dbUtil, conn, invId, stockCountMonthly.DocumentId);

                            // A newly created document is reported with status 1, the same status
                            // ApproveDocument sets on the object it uses for GetLastCountDate.
                            stockCountMonthly.DocumentStatus = 1;
                            GenerateXMLData(existingMaterialMonthlyList, material.Remark, stockCountMonthly.DocumentId, stockCountMonthly.DocumentStatus);
                        }
                        else
                        {
                            // No stock rows: the parameterless writer reports found false with no
                            // rows.
                            GenerateXMLData();
                        }
                    }
                }
                else
                {
                    Response.Clear();
                    Response.ContentType = "application/json";
                    Response.Write("{\"approve\":\"1\", \"mesg\":\"คุณได้ทำการอนุมัติการนับสต๊อกรายเดือนแล้ว คุณจะไม่สามารถแก้ไขข้อมูลได้.\"}");
                }
            }
            else
            {
                Response.Clear();
                Response.ContentType = "application/json";
                Response.Write("{\"lastdayOfMonth\":false}");
            }
        }
        else
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            string penddingDocumentJson = js.Serialize(penddingDocumentTypesInMonth);

            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write(penddingDocumentJson);
        }
    }

    protected void CancelDocument()
    {
        int invId = int.Parse(Request.Params["invId"]);
        int staffId = int.Parse(Request.Params["StaffID"]);
        int documentId = int.Parse(Request.Params["documentId"]);

        // The 7 here is the same document type id this page passes to the monthly document calls.
        CancelDocument cancelDoc = new CancelDocument(documentId, invId, 7, staffId);

        StringBuilder sb = new StringBuilder();
        sb.Append("{");
        // If the library cancel fails, nothing else is written and the body is "{}". The cancel
        // date and voiding staff are recorded only after a successful cancel.
        if (cancelDoc.CancelStockCountDocument(dbUtil, conn))
        {
            UpdateDocument(documentId, invId, 7, staffId);
            sb.Append("\"cancel\":\"1\", \"msg\":\"ยกเลิกการนับสต๊อกเรียบร้อย...\"");
        }
        sb.Append("}");

        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(sb.ToString());

    }

    /// <summary>
    /// Stamps cancel time and staff on one document row, matched by id, shop and type together.
    /// Values are bound as parameters.
    /// </summary>
    private void UpdateDocument(int documentId, int shopId, int documentTypeId, int staffId)
    {
        string sql = "update document set CancelDate=@cancelDate, " +
                    " VoidBy=@voidBy " +
                    " where DocumentID=@documentId " +
                    " and ShopID=@shopId " +
                    " and DocumentTypeID=@documentTypeId";

        // The timestamp is formatted with the invariant culture in a fixed year-month-day 24-hour
        // pattern, so the stored value does not depend on the request's language.
        MySqlParameter para1 = new MySqlParameter("@cancelDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", dateProvider));
        MySqlParameter para2 = new MySqlParameter("@voidBy", staffId);

        MySqlParameter para3 = new MySqlParameter("@documentId", documentId);
        MySqlParameter para4 = new MySqlParameter("@shopId", shopId);
        MySqlParameter para5 = new MySqlParameter("@documentTypeId", documentTypeId);

        MySqlCommand sqlComm = new MySqlCommand(sql, conn);
        sqlComm.Parameters.Add(para1);
        sqlComm.Parameters.Add(para2);

        sqlComm.Parameters.Add(para3);
        sqlComm.Parameters.Add(para4);
        sqlComm.Parameters.Add(para5);

        sqlComm.ExecuteNonQuery();
    }

    /// <summary>
    /// Desc: Check To See That If The Transfer Stock Data To Database Or Not Yet.
    /// </summary>
    /// <param name="shopId"></param>
    /// <param name="currYear"></param>
    /// <param name="currMonth"></param>
    /// <returns></returns>
    private bool CheckTransferDocument(int shopId, int currYear, int currMonth)
    {
        // False unless at least one matching row is counted.
        bool result = false;

        DateTime curDate = new DateTime(currYear, currMonth, 1);
        // The check targets the month after the one given. Month 12 of year Y rolls over to month
        // 1 of year Y+1; any other month just adds one.
        if (currMonth == 12)
        {
            curDate = new DateTime(currYear + 1, 1, 1);
        }
        else
        {
            curDate = new DateTime(currYear, currMonth + 1, 1);
        }

        MySqlCommand sqlComm = new MySqlCommand(" SELECT COUNT(DocumentID) " +
                     " FROM Document " +
                     " WHERE DocumentTypeID=10 " +
                     " AND ShopID=" + shopId +
                     " AND DocumentYear=" + curDate.Year +
                     " AND DocumentMonth=" + curDate.Month +
                     " AND DocumentStatus=2"
            , conn);
        // COUNT always returns one row, so Read succeeds and the value decides the result.
        MySqlDataReader myData = sqlComm.ExecuteReader();

        if (myData.Read())
        {
            if (myData.GetInt32(0) > 0)
            {
                 result = true;
            }
        }
        // The reader must be closed before the next command runs on the same connection.
        myData.Close();

        return result;
    }

    /// <summary>
    /// Finalizes the month's stock through InvClass.MonthlyStock, records the approving staff, and
    /// returns whether it succeeded. All inputs are re-read from the request.
    /// </summary>
    protected bool MonthlyStock()
    {
        string resultText = "";
        string curRemark = Request.Params.Get("remark");

        int invId = int.Parse(Request.Params["invId"]);
        int staffId = int.Parse(Request.Params["StaffID"]);

        int curYear = System.Convert.ToInt32(Request.Params["cYear"]);
        int curMonth = System.Convert.ToInt32(Request.Params["cMonth"]);

        DateTime dateTo = new DateTime(curYear, curMonth, System.DateTime.DaysInMonth(curYear, curMonth));
        // Read before locking. When true, stock count documents older than this month are
        // cancelled after a successful approval.
        bool isAutoCreate = ClsWebInventory.Shops.IsStockCountFromAutoCreate(dbUtil, conn);
        // Application.Lock serializes this section across all requests in the web application, so
        // two approvals cannot run MonthlyStock at the same time. Both return paths unlock.
        Application.Lock();

        DataTable rsReport = new DataTable();
        InvClass pRoMiSeInvClass = new InvClass();

        // The month and year passed are those of the month's last day, which equal cMonth and
        // cYear. On failure resultText carries the library's message.
        if (pRoMiSeInvClass.MonthlyStock(ref resultText, ref rsReport, 1, invId, dateTo.Month, dateTo.Year, true, "", invId, staffId, curRemark, conn) == true)
        {
            //Update ApproveBy in the monthly count document
            StockCountMonthly stockMonthly = new StockCountMonthly(invId);
            // Writes the approving staff id onto the monthly count document for this shop, year
            // and month.
            stockMonthly.UpdateApproveByStockDocument(conn, curYear, curMonth, staffId);

            // Cancel Stock Count Document
            if (isAutoCreate)
            {
                POSInventoryPOROModule.POSInventoryPOROModule.StockCount_CancelStockCountDocumentBeforeThisMonth(dbUtil, conn, dateTo.Month, dateTo.Year, invId, ref resultText);
            }
            Application.UnLock();
            return true;
        }
        else
        {
            // Failures go to both the database error table and the log file; the caller only sees
            // false.
            POSUtilSQL.InsertErrorDetail(dbUtil, conn, "Error : "+resultText);
            LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(Server.MapPath("../../LogFiles") + System.IO.Path.DirectorySeparatorChar, "MonthlyStock", "MonthlyStock", resultText);

            Application.UnLock();
            return false;
        }
    }

    protected void GetMonthlyStockCountColumn()
    {
        // Loads the column layout that GetMonthlyStockData passes into the stock query.
        dtStockCountColumn = StockCardModule.StockCountColumn(dbUtil, conn);
    }

    /// <summary>
    /// Fills dtStockCountData for the shop in invId across the range. A docID above zero ties the
    /// figures to that document; zero reads live stock.
    /// </summary>
    protected void GetMonthlyStockData(DateTime dateFrom, DateTime dateTo, int docID)
    {
        int invId = int.Parse(Request.Params["invId"]);

        if (docID > 0)
        {
            dtStockCountData = StockCardModule.MonthlyStockCountViewDetail(dbUtil, conn, dtStockCountColumn, invId, dateFrom,
                                                                        dateTo, docID, invId, 1, 1, 1, 1, "1");
        }
        else
        {
            dtStockCountData = StockCardModule.MonthlyStockCountViewDetail(dbUtil, conn, dtStockCountColumn, invId, dateFrom,
                                                                        dateTo, 1, 1, 1, 1, "1");
        }
    }

    /// <summary>
    /// Writes dtStockCountData as grid JSON for a document not yet saved, so every row carries
    /// documentStatus 0 and documentId 0.
    /// </summary>
    protected void GenerateXMLData()
    {
        StringBuilder xmlResult = new StringBuilder();
        xmlResult.Append("{");
        xmlResult.Append("\"page\":\"1\",\"total\":\"\",\"records\":\"\",");

        // With no rows, the rows key is left out and found is false. The trailing documentStatus
        // and documentId fields are always added.
        if (dtStockCountData.Rows.Count > 0)
        {
            xmlResult.Append("\"rows\":[");

            for (int i = 0; i <= dtStockCountData.Rows.Count - 1; i++)
            {
                decimal result = 0;
                string tempDisplay = "";

                // The raw Summary is kept as unitSmallAmount, while summary, mcountremain and
                // mcountamount all show the amount converted to the count unit.
                decimal unitSmallAmount = System.Convert.ToDecimal(dtStockCountData.Rows[i]["Summary"]);
                result = StockCardModule.ConvertMaterialAmountInStockCountToStockCountUnit(dtStockCountData, i, "Summary");
                tempDisplay = result.ToString(formatClass.MaterialQtyFormat, culture);

                xmlResult.Append("{");
                xmlResult.Append("\"id\":\"" + (i + 1) + "\",");
                // Double quotes, apostrophes and tabs are stripped, so the text can sit inside the
                // hand-built JSON strings.
                xmlResult.Append("\"mcode\": \"" + dtStockCountData.Rows[i]["MaterialCode"].ToString().Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim() + "\",");
                xmlResult.Append("\"mname\":\"" + dtStockCountData.Rows[i]["MaterialName"].ToString().Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim() + "\",");
                xmlResult.Append("\"summary\":\"" + result.ToString(formatClass.MaterialQtyFormat, culture) + "\",");
                xmlResult.Append("\"unitSmallAmount\":\"" + unitSmallAmount.ToString(formatClass.MaterialQtyFormat, culture) + "\",");
                xmlResult.Append("\"mcountremain\":\"" + tempDisplay + "\",");
                xmlResult.Append("\"mcountamount\":\"" + tempDisplay + "\",");
                xmlResult.Append("\"mdiffdisplay\":\"\",");
                xmlResult.Append("\"mdiff\":\"\",");
                xmlResult.Append("\"munit\":\"" + dtStockCountData.Rows[i]["StockCountUnitName"].ToString().Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim() + "\",");
                xmlResult.Append("\"mcostperunit\":\"\",");
                xmlResult.Append("\"mtotalcost\":\"\",");
                xmlResult.Append("\"mid\":\"" + dtStockCountData.Rows[i]["MaterialID"].ToString() + "\",");
                xmlResult.Append("\"munitlargeid\":\"" + dtStockCountData.Rows[i]["UnitLargeID"].ToString() + "\",");
                xmlResult.Append("\"countunitid\":\"" + dtStockCountData.Rows[i]["UnitSmallID"].ToString() + "\",");
                xmlResult.Append("\"documentStatus\":0,\"documentId\":0");

                xmlResult.Append("}");

                // A comma goes after every row except the last, keeping the array valid.
                if (i < dtStockCountData.Rows.Count - 1)
                {
                    xmlResult.Append(",");
                }
            }
            xmlResult.Append("],\"remark\":\"\", \"found\":true");
        }
        else
        {
            xmlResult.Append("\"found\":false");
        }

        xmlResult.Append(",\"documentStatus\":0,\"documentId\":0}");

        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(xmlResult.ToString());
    }

    /// <summary>
    /// Writes a saved document's material list as grid JSON. Unlike the parameterless writer, page,
    /// total and records are numbers, and found is always true.
    /// </summary>
    protected void GenerateXMLData(List<Material> materialList, string remark, int documentId, int documentStatus)
    {
        StringBuilder xmlResult = new StringBuilder();
        xmlResult.Append("{");
        xmlResult.Append("\"page\":1,\"total\":0,\"records\":0,");

        if (materialList.Count > 0)
        {
            xmlResult.Append("\"rows\":[");
            for (int i = 0; i <= materialList.Count - 1; i++)
            {
                string summaryAmount = materialList[i].MaterialAmount.ToString(formatClass.MaterialQtyFormat, culture);
                string diffAmount = materialList[i].DiffAmount.ToString(formatClass.MaterialQtyFormat, culture);

                // An amount of -1 or below is the "not counted" placeholder, so the count and
                // difference are shown blank and UnitSmallAmount is zeroed. Otherwise a positive
                // difference gets a "+" and a negative one a span. For example, DiffAmount 3 shows
                // "+3".
                if (materialList[i].MaterialAmount <= -1)
                {
                    summaryAmount = "";
                    diffAmount = "";
                    materialList[i].UnitSmallAmount = 0;
                }
                else if (materialList[i].DiffAmount > 0)
                {
                    diffAmount = "+" + materialList[i].DiffAmount.ToString(formatClass.MaterialQtyFormat, culture);
                }
                else if (materialList[i].DiffAmount < 0)
                {
                    diffAmount = "<span>" + materialList[i].DiffAmount.ToString(formatClass.MaterialQtyFormat, culture) + "</span>";
                }

                xmlResult.Append("{");
                xmlResult.Append("\"id\":" + (i + 1) + ",");
                // Backslashes are also removed here, along with quotes, apostrophes and tabs.
                xmlResult.Append("\"mcode\": \"" + materialList[i].MaterialCode.ToString().Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Replace("\\", string.Empty).Trim() + "\",");
                xmlResult.Append("\"mname\":\"" + materialList[i].MaterialName.ToString().Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Replace("\\", string.Empty).Trim() + "\",");
                // The summary and remaining columns both come from ProductDiscountAmount.
                xmlResult.Append("\"summary\":\"" + materialList[i].ProductDiscountAmount.ToString(formatClass.MaterialQtyFormat, culture) + "\",");
                xmlResult.Append("\"unitSmallAmount\":\"" + materialList[i].UnitSmallAmount.ToString(formatClass.MaterialQtyFormat, culture) + "\",");
                xmlResult.Append("\"mcountremain\":\"" + materialList[i].ProductDiscountAmount.ToString(formatClass.MaterialQtyFormat, culture) + "\",");
                xmlResult.Append("\"mcountamount\":\"" + summaryAmount + "\",");
                xmlResult.Append("\"mdiffdisplay\":\"" + diffAmount + "\",");
                // mdiff always carries the plain formatted difference, while mdiffdisplay carries
                // the decorated or blank form.
                xmlResult.Append("\"mdiff\":\"" + materialList[i].DiffAmount.ToString(formatClass.MaterialQtyFormat, culture) + "\",");
                xmlResult.Append("\"munit\":\"" + materialList[i].MaterialUnitName.ToString() + "\",");
                xmlResult.Append("\"mcostperunit\":\"\",");
                xmlResult.Append("\"mtotalcost\":\"\",");
                xmlResult.Append("\"mid\":\"" + materialList[i].MaterialId.ToString() + "\",");
                xmlResult.Append("\"munitlargeid\":\"" + materialList[i].MaterialUnitLargeId.ToString() + "\",");
                xmlResult.Append("\"countunitid\":\"" + materialList[i].MaterialUnitSmallId.ToString() + "\",");
                xmlResult.Append("\"documentStatus\":\"" + materialList[i].DocumentStatus + "\", ");
                xmlResult.Append("\"documentId\":\"" + materialList[i].DocumentId + "\"");
                xmlResult.Append("}");

                if (i < materialList.Count - 1)
                {
                    xmlResult.Append(",");
                }
            }
            xmlResult.Append("],");
        }

        // A null remark becomes empty. Newlines are also removed, since the remark goes into a
        // single JSON string.
        if (remark == null)
        {
            remark = "";
        }
        xmlResult.Append("\"remark\":\"" + remark.Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Replace("\n", string.Empty).Replace("\\", string.Empty).Trim() + "\", \"found\":true," +
                         "\"documentStatus\":" + documentStatus + ",\"documentId\":" + documentId);


        xmlResult.Append("}");

        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(xmlResult.ToString());
    }

    /// <summary>
    /// Finds who approved the type-10 status-2 document that refers to the given document and shop.
    /// The left join and the DBNull checks give empty strings for a missing staff row; no match at
    /// all returns an empty Staffs.
    /// </summary>
    private Staffs getApproveStaff(int refDocId, int refShopId)
    {
        Staffs result = new Staffs();
        string sqlStr = "SELECT b.StaffCode, b.StaffFirstName, b.StaffLastName " +
                        " FROM " +
                        " Document a " +
                        " LEFT JOIN Staffs b " +
                        " ON a.ApproveBy=b.StaffID " +
                        " WHERE a.DocumentIDRef=" + refDocId +
                        " AND a.DocIDRefShopID=" + refShopId +
                        " AND a.DocumentTypeID=10 AND a.DocumentStatus=2";

        MySqlCommand myCommand = new MySqlCommand(sqlStr, conn);
        MySqlDataReader myData = myCommand.ExecuteReader();

        if (myData.Read())
        {
            result.StaffCode = myData["StaffCode"] != DBNull.Value ? myData.GetString("StaffCode") : "";
            result.StaffFirstName = myData["StaffFirstName"] != DBNull.Value ? myData.GetString("StaffFirstName") : "";
            result.StaffLastName = myData["StaffLastName"] != DBNull.Value ? myData.GetString("StaffLastName") : "";
        }

        myData.Close();

        return result;
    }

    /// <summary>
    /// Returns the UpdateDate of the approved type-10 document that refers to the given document,
    /// or DateTime.MinValue when there is none or the date is null.
    /// </summary>
    private DateTime getTransferApproveDate(int refDocId, int refDocShopId)
    {
        DateTime result = DateTime.MinValue;
        string sqlStr = "SELECT UpdateDate " +
                       " FROM Document " +
                       " WHERE DocumentIDRef=" + refDocId +
                       " AND DocIDRefShopID=" + refDocShopId +
                       " AND DocumentTypeID=10 AND DocumentStatus=2";

        MySqlCommand myCommand = new MySqlCommand(sqlStr, conn);
        MySqlDataReader myData = myCommand.ExecuteReader();

        if (myData.Read())
        {
            // UpdateDate is the only selected column, so GetDateTime(0) reads it.
            result = myData["UpdateDate"] != DBNull.Value ? myData.GetDateTime(0) : result;
        }

        myData.Close();

        return result;
    }  

    private List<Dictionary<string, object>> getPenddingDocumentTypes(int invID, DateTime fromDate, DateTime toDate)
    {
        DataTable dtNotApproveDocument = GetNotApproveDocument(invID, fromDate, toDate);

        List<Dictionary<string, object>> NotApproveDocumentTypeList = new List<Dictionary<string, object>>();
        for (int i = 0; i < dtNotApproveDocument.Rows.Count; i++)
        {
            Dictionary<string, object> DocumentTypes = new Dictionary<string, object>();
            DocumentTypes.Add("DocumentTypeHeader", dtNotApproveDocument.Rows[i]["DocumentTypeName"].ToString());
            NotApproveDocumentTypeList.Add(DocumentTypes);
        }
        return NotApproveDocumentTypeList;
    }
    private DataTable GetNotApproveDocument(int invID, DateTime fromDate, DateTime toDate)
    {
        // FormatDateForMySQL provides the date text that is placed directly into the WHERE clause.
        string dateFrom = pRoMiSeUtil.pRoMiSeUtil.FormatDateForMySQL(fromDate);
        string dateTo = pRoMiSeUtil.pRoMiSeUtil.FormatDateForMySQL(toDate);

        // Groups status-1 documents in the range by type, leaving out types 7, 24 and 30 and types
        // whose MovementInStock is 0. Type names come in the current langId, and one row per type
        // means there is still something to approve.
        string strSQL = " SELECT dt.DocumentTypeID, dt.DocumentTypeName, COUNT(*) as NoDocument " + 
                        " FROM Document d, DocumentType dt " +
                        " WHERE d.DocumentTypeID NOT IN (7,24,30) " + 
                        " AND dt.MovementInStock <> 0 " +
                        " AND  d.ProductLevelID = " + invID +
                        " AND DocumentDate >= " + dateFrom +
                        " AND DocumentDate <= " + dateTo +
                        " AND  DocumentStatus IN (1)" +
                        " AND d.DocumentTypeID = dt.DocumentTypeID " +
                        " AND d.ShopID = dt.ShopID AND dt.LangID = " + langId +
                        " Group By dt.DocumentTypeID, dt.DocumentTypeName ";

        return dbUtil.List(strSQL, conn);
    }
    /// <summary>
    /// Returns true when no pending stock-moving documents exist for the month. Otherwise it
    /// returns false with their type names in resultText.
    /// </summary>
    private bool CanApproveTransferStock(int shopId, int currYear, int currMonth, ref string resultText)
    {
        // ประกาศ
        DataTable dtNotApproveDocument;
        DateTime dateFrom = new DateTime(currYear, currMonth, 1);
        // AddMonths(1).AddDays(-1) gives the month's last day: the first of the month plus one
        // month, minus one day.
        DateTime dateTo = dateFrom.AddMonths(1).AddDays(-1);
        // เช็ค
        dtNotApproveDocument = GetNotApproveDocument(shopId, dateFrom, dateTo);
        resultText = "";
        if (dtNotApproveDocument.Rows.Count == 0)
            return true;
        for (int j = 0; j < dtNotApproveDocument.Rows.Count; j++)
        {
            resultText = resultText + dtNotApproveDocument.Rows[j]["DocumentTypeName"] + ", ";
        }
        // Removes the final ", " separator, so names A and B become "A, B". The loop runs only
        // when there is at least one row, so the string is long enough.
        resultText = resultText.Substring(0, resultText.Length - 2);
        return false;
    }

    /// <summary>
    /// Reads a numeric program setting that decides whether negative stock is zeroed when counts
    /// are saved. A missing row or null value gives 0.
    /// </summary>
    private int CheckForwardStockType()
    {
        int setForwardStockType = 0; //default

        MySqlCommand myComm = new MySqlCommand(" SELECT PropertyValue " +
                                                " FROM ProgramPropertyValue " +
                                                " WHERE ProgramTypeID=3" +
                                                " AND PropertyID=19" +
                                                " AND KeyID=1 "
                                                , conn);

        MySqlDataReader myData = myComm.ExecuteReader();
        if (myData.Read())
        {
            if (myData["PropertyValue"] != DBNull.Value)
            {
                setForwardStockType = myData.GetInt32("PropertyValue");
            }
        }
        myData.Close();

        return setForwardStockType;
    }

    /// <summary>
    /// Writes count history rows as grid JSON. The rows array is always present, even when empty.
    /// </summary>
    protected void GenerateHistoryXMLData(List<StockCountHistory> stockCountHistoryList)
    {
        StringBuilder xmlResult = new StringBuilder();
        xmlResult.Append("{");
        xmlResult.Append("\"page\":\"1\",\"total\":\"1\",\"records\":\"\",");

        xmlResult.Append("\"rows\":[");

        if (stockCountHistoryList.Count > 0)
        {
            String countStatus = "";

            for (int i = 0; i <= stockCountHistoryList.Count - 1; i++)
            {
                if (stockCountHistoryList[i].DocumentStatus.ToString() == "1")
                {
                    countStatus = "1";
                }
                else if (stockCountHistoryList[i].DocumentStatus.ToString() == "2")
                {
                    countStatus = "2";
                }
                else if (stockCountHistoryList[i].DocumentStatus.ToString() == "99")
                {
                    countStatus = "99";
                }

                string strTransferDate;
                // Document status maps to the same status string sent twice, as status and
                // documentStatus. The transfer date shows "-" when no approved type-10 document
                // refers to this one.
                if (getTransferApproveDate(stockCountHistoryList[i].DocumentId, stockCountHistoryList[i].ShopId) > DateTime.MinValue)
                {
                    DateTime transDate = getTransferApproveDate(stockCountHistoryList[i].DocumentId, stockCountHistoryList[i].ShopId);
                    strTransferDate = transDate.ToString(formatClass.FullDateTimeFormat, culture);
                }
                else
                {
                    strTransferDate = "-";
                }

                // Each row runs its own queries for the transfer date and the approving staff on
                // the shared connection.
                Staffs approveStaff = getApproveStaff(stockCountHistoryList[i].DocumentId, stockCountHistoryList[i].ShopId);

                xmlResult.Append("{");
                xmlResult.Append("\"id\" : \"" + (i + 1).ToString() + "\",");
                xmlResult.Append("\"countdate\": \"" + stockCountHistoryList[i].DocumentDate.ToString(formatClass.FullDateFormat, culture) + "\",");
                xmlResult.Append("\"updateDate\": \"" + strTransferDate + "\",");
                xmlResult.Append("\"staffname\":\"" + stockCountHistoryList[i].StaffCode + " " + stockCountHistoryList[i].StaffFirstName +
                                  " " + stockCountHistoryList[i].StaffLastName + "\",");
                xmlResult.Append("\"approveStaffName\":\"" + approveStaff.StaffCode + " " + approveStaff.StaffFirstName +
                                  " " + approveStaff.StaffLastName + "\",");
                xmlResult.Append("\"status\":\"" + countStatus + "\",");
                xmlResult.Append("\"documentId\":\"" + stockCountHistoryList[i].DocumentId.ToString() + "\",");
                xmlResult.Append("\"inv\":\"" + stockCountHistoryList[i].ShopId.ToString() + "\",");
                xmlResult.Append("\"documentStatus\":\"" + countStatus + "\",");
                // stock_date_hide uses the server's current culture through ToShortDateString,
                // unlike countdate, which uses formatClass and culture.
                xmlResult.Append("\"stock_date_hide\":\"" + stockCountHistoryList[i].DocumentDate.ToShortDateString() + "\",");
                xmlResult.Append("\"remark\":\"" + stockCountHistoryList[i].Remark.Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Replace("\n", string.Empty).Replace("\\", string.Empty).Trim() + "\"");
                xmlResult.Append("}");

                if (i < stockCountHistoryList.Count - 1)
                {
                    xmlResult.Append(",");
                }
            }
        }
        xmlResult.Append("]");
        xmlResult.Append("}");

        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(xmlResult.ToString());
    }

    /// <summary>
    /// Builds the localized "cannot count because these document types are not approved" message.
    /// Texts come from the Language_03.xml resource, with the Thai defaults used when an id is
    /// missing.
    /// </summary>
    protected string GetAlertTextForNotApproveDocument(string notApproveDocTypeName)
    {
        string result = "";
        string langName = "Language_03.xml";
        
        #region StockCount_01_MonthlyStock 
        string pLangPath = Request.PhysicalApplicationPath;
        // The resource path is the application's physical root joined with Resources using a
        // backslash separator.
        pLangPath = pLangPath + "\\Resources\\" + langName;

        List<Language_Data> pLangData = pRoMiSeLanguage.pRoMiSeLanguage.ListLangInfo(20003, 3, -1, langId, pLangPath);

        // ขึ้น ข้อความแจ้งเตือนว่า คุณไม่สามารถนับสต๊อกรายเดือนได้ เนื้องจาก-> ใบเพิ่มสต๊อก ใบตัดสต๊อก ยังไม่ได้อนุมัติ
        result = GetLangText(pLangData, 27, "คุณไม่สามารถนับสต๊อกรายเดือนได้") + " " +
                 GetLangText(pLangData, 28, "เนื้องจาก") + notApproveDocTypeName + " " +
                 GetLangText(pLangData, 29, "ยังไม่ได้อนุมัติ");
        #endregion
        return result;
    }

    /// <summary>
    /// Returns the Lang of the first entry whose TextID matches, or defaultText when none matches
    /// or the list is empty.
    /// </summary>
    protected string GetLangText(List<Language_Data> langList, int textID, string defaultText)
    {
        for (int i = 0; i < langList.Count; i++)
        {
            if (langList[i].TextID == textID)
            {
                return langList[i].Lang;
            }
        }
        return defaultText;
    }
}
