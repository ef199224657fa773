/*
 * Checks the page's load, updateStockCount, save and cancelDocument actions for monthly count
 * documents (type 7). Each test makes its own Shop, opens or reads March 2025's count document
 * through load, and checks both the JSON answer and the Document rows left behind.
 */
using System;
using Xunit;

namespace MonthlyStock.Tests
{
    public class CountDocumentTests
    {
        const string March = "&cMonth=3&cYear=2025";

        [Fact]
        public void Load_WritesTheCountDocumentAtTheMonthsStock_AndRecalculatesIt()
        {
            Shop shop = new Shop();
            // March stock is the approved carry-forward of March 1 plus approved receipts minus
            // approved stock-outs in March: 1 + 2 + 6/12 - 3/12 = 3.25 boxes; the status-1 receipt
            // and the February documents are left out.
            shop.Document(10, "2025-03-01", 2, shop.Box, 1, 1);
            shop.Document(1, "2025-03-05", 2, shop.Box, 1, 2, shop.Box, 2, 6, shop.Piece, 2, 5);
            shop.Document(2, "2025-03-10", 2, shop.Box, 2, 3);
            shop.Document(1, "2025-03-12", 1, shop.Box, 1, 100);
            shop.Document(1, "2025-02-12", 2, shop.Box, 1, 100);
            shop.Document(10, "2025-02-01", 2, shop.Box, 1, 100);

            var answer = shop.Call("action=load" + March);
            Assert.Equal(new[] { "3.25", "5.00" }, Shop.Column(answer, "summary"));
            // Nothing is counted yet, so every count is empty.
            Assert.Equal(new[] { "", "" }, Shop.Column(answer, "mcountamount"));
            Assert.Equal(1, answer["documentStatus"]);
            int documentId = (int)answer["documentId"];
            // Load has written the count document and left it open (status 1).
            Assert.Equal(1, Shop.Number("SELECT DocumentStatus FROM Document WHERE DocumentID=@id AND DocumentTypeID=7", "@id", documentId));

            // A later approved stock-out of 2 pieces makes the same document's summary 5 - 2 = 3
            // when loaded again.
            shop.Document(2, "2025-03-20", 2, shop.Piece, 2, 2);
            answer = shop.Call("action=load" + March);
            Assert.Equal(documentId, answer["documentId"]);
            Assert.Equal(new[] { "3.25", "3.00" }, Shop.Column(answer, "summary"));
        }

        [Fact]
        public void Load_WithAutoCount_CountsTheSystemStock_NeverBelowZero()
        {
            Shop shop = new Shop();
            shop.Document(1, "2025-03-05", 2, shop.Box, 1, 2);
            shop.Document(2, "2025-03-06", 2, shop.Piece, 2, 4);
            // autoCount fills each count from system stock: 2 boxes, and 0 rather than -4 for the
            // piece material.
            var answer = shop.Call("action=load&autoCount=1" + March);
            Assert.Equal(new[] { "2.00", "0.00" }, Shop.Column(answer, "mcountamount"));
            // The small-unit amount is the count times 12 for the box material: 2 x 12 = 24.
            Assert.Equal(new[] { "24.00", "0.00" }, Shop.Column(answer, "unitSmallAmount"));
        }

        [Fact]
        public void Load_AnswersAMonthNotOver_AnApprovedCount_AndAShopWithoutMaterials()
        {
            Shop shop = new Shop();
            DateTime nextMonth = DateTime.Today.AddMonths(1);
            Assert.Equal(false, shop.Call("action=load&cMonth=" + nextMonth.Month + "&cYear=" + nextMonth.Year)["lastdayOfMonth"]);
            shop.Document(7, "2025-03-31", 2);
            // An approved count document already exists for March, so load answers approve 1.
            Assert.Equal("1", shop.Call("action=load" + March)["approve"]);
            // A shop with no materials answers found false.
            Assert.Equal(false, new Shop(false).Call("action=load" + March)["found"]);
        }

        [Fact]
        public void UpdateStockCount_SavesTheCount_AndLoadShowsItsDifference()
        {
            Shop shop = new Shop();
            shop.Document(1, "2025-03-05", 2, shop.Box, 1, 3, shop.Piece, 2, 5);
            int documentId = shop.DocumentId("action=load" + March);
            var answer = shop.Call("action=updateStockCount&documentId=" + documentId + "&materialId=" + shop.Box + "&summaryAmount=3&countAmount=3.5&unitLargeId=1");
            Assert.Equal("application/json", shop.ContentType);
            Assert.Equal(1, answer["update_status"]);
            // The difference is count minus summary, 3.5 - 3 = 0.50, shown with a plus sign.
            Assert.Equal("+0.50", answer["diffAmount"]);
            answer = shop.Call("action=updateStockCount&documentId=" + documentId + "&materialId=" + shop.Piece + "&summaryAmount=5&countAmount=-2&unitLargeId=2");
            // A negative count is stored as 0, so the difference is 0 - 5 and comes back wrapped
            // in a span.
            Assert.Equal("0.00", answer["countAmount"]);
            Assert.Equal("<span>-5.00</span>", answer["diffAmount"]);

            answer = shop.Call("action=load" + March);
            Assert.Equal(new[] { "3.50", "0.00" }, Shop.Column(answer, "mcountamount"));
            Assert.Equal(new[] { "+0.50", "<span>-5.00</span>" }, Shop.Column(answer, "mdiffdisplay"));
        }

        [Fact]
        public void Save_StoresTheRemarkWithoutQuotesAndTabs()
        {
            Shop shop = new Shop();
            int documentId = shop.DocumentId("action=load" + March);
            // The remark holds double quotes and a tab; it comes back from load with both removed
            // and the rest unchanged.
            var answer = shop.Call("action=save&documentId=" + documentId + "&remark=" + Uri.EscapeDataString("นับ \"ครบ\"\tแล้ว") + March);
            Assert.Equal("1", answer["save"]);
            Assert.Equal(documentId.ToString(), answer["documentId"]);
            Assert.Equal(shop.Id.ToString(), answer["shopId"]);
            Assert.Equal("นับ ครบแล้ว", shop.Call("action=load" + March)["remark"]);
        }

        [Fact]
        public void CancelDocument_CancelsAnOpenCount_ButNotAnApprovedOne()
        {
            Shop shop = new Shop();
            int documentId = shop.DocumentId("action=load" + March);
            Assert.Equal("1", shop.Call("action=cancelDocument&StaffID=2&documentId=" + documentId)["cancel"]);
            Assert.Equal(2, Shop.Number("SELECT VoidBy FROM Document WHERE DocumentID=@id AND DocumentStatus=99 AND CancelDate IS NOT NULL", "@id", documentId));
            // A cancelled document takes no more counts, and the next load opens a new one.
            Assert.Equal(0, shop.Call("action=updateStockCount&documentId=" + documentId + "&materialId=" + shop.Box + "&summaryAmount=0&countAmount=1&unitLargeId=1")["update_status"]);
            Assert.NotEqual(documentId, shop.DocumentId("action=load" + March));

            int approvedId = shop.Document(7, "2025-02-28", 2);
            // An approved count cannot be cancelled: the answer is an empty object and the status
            // stays 2.
            Assert.Empty(shop.Call("action=cancelDocument&documentId=" + approvedId));
            Assert.Equal(2, Shop.Number("SELECT DocumentStatus FROM Document WHERE DocumentID=@id", "@id", approvedId));
        }
    }
}
