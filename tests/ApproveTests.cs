/*
 * Checks the page's approve and autoTransfer actions, each test against a fresh Shop. Approving a
 * counted month's document closes it, records the approving staff and writes an approved
 * carry-forward document dated the first of the next month, and the next month's load starts from
 * the counted amounts. Other tests expect refusal codes for waiting documents, an unfinished month
 * and a missing count, and expect auto-create to cancel older open counts.
 */
using System;
using System.IO;
using Xunit;

namespace MonthlyStock.Tests
{
    public class ApproveTests
    {
        const string March = "&cMonth=3&cYear=2025";

        [Fact]
        public void Approve_ClosesTheMonth_AndCarriesTheCountsIntoTheNext()
        {
            Shop shop = new Shop();
            shop.Document(1, "2025-03-05", 2, shop.Box, 1, 3, shop.Piece, 2, 5);
            int documentId = shop.DocumentId("action=load" + March);
            // Counts 2.5 boxes against a system stock of 3; the piece material stays uncounted.
            shop.Call("action=updateStockCount&documentId=" + documentId + "&materialId=" + shop.Box + "&summaryAmount=3&countAmount=2.5&unitLargeId=1");

            Assert.Equal("1", shop.Call("action=approve&StaffID=2&documentId=" + documentId + March)["approve"]);
            Assert.Equal(2, Shop.Number("SELECT ApproveBy FROM Document WHERE DocumentID=@id AND DocumentStatus=2", "@id", documentId));
            Assert.Equal(2, Shop.Number("SELECT ApproveBy FROM Document WHERE DocumentIDRef=@id AND DocIDRefShopID=@shop AND DocumentTypeID=10 " +
                                        "AND DocumentStatus=2 AND DocumentDate='2025-04-01' AND UpdateDate IS NOT NULL", "@id", documentId, "@shop", shop.Id));
            // April starts at the counted 2.5 boxes and at the uncounted material's system stock
            // of 5.
            Assert.Equal(new[] { "2.50", "5.00" }, Shop.Column(shop.Call("action=load&cMonth=4&cYear=2025"), "summary"));
            Assert.Equal("-2", shop.Call("action=approve&documentId=" + documentId + March)["approve"]);
        }

        [Fact]
        public void Approve_RefusesWhileDocumentsWait_BeforeTheMonthIsOver_AndWithoutACount()
        {
            Shop shop = new Shop();
            int documentId = shop.DocumentId("action=load" + March);
            // An unapproved stock-out (status 1) inside March is what blocks the approval with -3.
            shop.Document(2, "2025-03-20", 1, shop.Box, 1, 1);
            // Language 2 gets the English message; the next call, with the default language 1,
            // gets the same message in the other language.
            var answer = shop.Call("action=approve&documentId=" + documentId + March, "2");
            Assert.Equal("-3", answer["approve"]);
            Assert.Equal("You cannot count the monthly stock because Stock out is not approved yet", answer["mesg"]);
            Assert.Equal("คุณไม่สามารถนับสต๊อกรายเดือนได้ เนื่องจากใบตัดสต๊อก ยังไม่ได้อนุมัติ", shop.Call("action=approve&documentId=" + documentId + March)["mesg"]);

            DateTime today = DateTime.Today;
            // The current month is not over yet, which the page answers with 99.
            Assert.Equal("99", shop.Call("action=approve&documentId=0&cMonth=" + today.Month + "&cYear=" + today.Year)["approve"]);

            // With documentId 0 and no open January count the page answers 0; the reason holds the
            // shop id and so differs per test, and it goes to the log file and, prefixed with
            // "Error : ", exactly once into ErrorDetail.
            Assert.Equal("0", shop.Call("action=approve&documentId=0&cMonth=1&cYear=2025")["approve"]);
            string reason = "No open stock count document of 1/2025 for shop " + shop.Id;
            Assert.Contains(reason, File.ReadAllText(Path.Combine(Shop.LogFolder, "MonthlyStock.txt")));
            Assert.Equal(1, Shop.Number("SELECT COUNT(*) FROM ErrorDetail WHERE ErrorText=@text", "@text", "Error : " + reason));
        }

        [Fact]
        public void Approve_WithAutoCreate_CancelsTheOlderOpenCounts()
        {
            Shop shop = new Shop();
            int olderId = shop.Document(7, "2025-01-31", 1);
            int documentId = shop.DocumentId("action=load" + March);
            // Turns on the program property this test needs; the finally block removes it so later
            // tests, which never run in parallel, see the default.
            Shop.Execute("REPLACE INTO ProgramPropertyValue VALUES (3, 20, 1, 1)");
            try
            {
                Assert.Equal("1", shop.Call("action=approve&documentId=" + documentId + March)["approve"]);
            }
            finally
            {
                Shop.Execute("DELETE FROM ProgramPropertyValue WHERE ProgramTypeID=3 AND PropertyID=20");
            }
            // The January count left open is cancelled (status 99) by the approval of March.
            Assert.Equal(99, Shop.Number("SELECT DocumentStatus FROM Document WHERE DocumentID=@id", "@id", olderId));
        }

        [Fact]
        public void AutoTransfer_CountsTheMonthAtItsSystemStock_AndCarriesItForward()
        {
            Shop shop = new Shop();
            // 18 pieces at 12 per box make 1.5 boxes of system stock, which autoTransfer carries
            // into April as if counted.
            shop.Document(1, "2025-03-05", 2, shop.Box, 2, 18, shop.Piece, 2, 5);
            Assert.Equal("1", shop.Call("action=autoTransfer&documentId=0" + March)["approve"]);
            Assert.Equal(new[] { "1.50", "5.00" }, Shop.Column(shop.Call("action=load&cMonth=4&cYear=2025"), "summary"));

            var countDate = shop.Call("action=getCountDate");
            Assert.Equal("1", countDate["isTransfer"]);
            Assert.Equal(new DateTime(2025, 4, 1).ToString("dd/MM/yyyy", Shop.Thai), countDate["lastTransfer"]);
            Assert.Equal("-2", shop.Call("action=autoTransfer&documentId=0" + March)["approve"]);
        }
    }
}
