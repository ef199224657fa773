/*
 * Checks the history and historyDetail actions: the list of a shop's count documents in a date
 * range with the staff who wrote and approved them, and the lines of one count document.
 */
using System;
using Xunit;

namespace MonthlyStock.Tests
{
    public class HistoryTests
    {
        [Fact]
        public void History_ListsTheShopsCountsInTheRange_WithWhoWroteAndApprovedThem()
        {
            Shop shop = new Shop();
            int approvedId = shop.DocumentId("action=load&cMonth=3&cYear=2025");
            shop.Call("action=approve&StaffID=2&documentId=" + approvedId + "&cMonth=3&cYear=2025");
            int openId = shop.DocumentId("action=load&cMonth=4&cYear=2025");
            int cancelledId = shop.Document(7, "2025-02-28", 99);
            // Outside the range; the next line's document belongs to another shop, so neither is
            // listed.
            shop.Document(7, "2024-12-31", 1);
            new Shop().Document(7, "2025-03-31", 1);

            var answer = shop.Call("action=history&dateFrom=1&monthFrom=1&yearFrom=2025&dateTo=30&monthTo=4&yearTo=2025");
            // Rows come in date order, February, March, April, the cancelled one included.
            Assert.Equal(new[] { cancelledId.ToString(), approvedId.ToString(), openId.ToString() }, Shop.Column(answer, "documentId"));
            Assert.Equal(new[] { "99", "2", "1" }, Shop.Column(answer, "status"));
            Assert.Equal(new[] { "", "", "" }, Shop.Column(answer, "remark"));
            var approved = Shop.Rows(answer)[1];
            Assert.Equal(new DateTime(2025, 3, 31).ToString("dd/MM/yyyy", Shop.Thai), approved["countdate"]);
            // Staff names are shown as code, first name and last name; the writer is staff 1
            // because Call adds StaffID=1, the approver staff 2.
            Assert.Equal("S001 สมชาย ใจดี", approved["staffname"]);
            Assert.Equal("S002 Jane Doe", approved["approveStaffName"]);
            DateTime carried = (DateTime)Shop.Scalar("SELECT UpdateDate FROM Document WHERE DocumentIDRef=@id AND DocumentTypeID=10", "@id", approvedId);
            // The approved row's update date is that of its carry-forward document; the open one
            // shows -.
            Assert.Equal(carried.ToString("dd/MM/yyyy HH:mm", Shop.Thai), approved["updateDate"]);
            Assert.Equal("-", Shop.Rows(answer)[2]["updateDate"]);

            // A range with no documents gives an empty rows list.
            Assert.Empty(Shop.Rows(shop.Call("action=history&dateFrom=1&monthFrom=6&yearFrom=2025&dateTo=30&monthTo=6&yearTo=2025")));
        }

        [Fact]
        public void HistoryDetail_ListsOnlyTheCountedLines_UnlessTheCountIsApproved()
        {
            Shop shop = new Shop();
            int documentId = shop.DocumentId("action=load&cMonth=3&cYear=2025");
            shop.Call("action=updateStockCount&documentId=" + documentId + "&materialId=" + shop.Piece + "&summaryAmount=0&countAmount=4&unitLargeId=2");
            shop.Call("action=save&documentId=" + documentId + "&remark=checked&cMonth=3&cYear=2025");

            // With documentStatus 1 only materials that have a count are listed; with 2 every
            // material is.
            var answer = shop.Call("action=historyDetail&documentStatus=1&documentId=" + documentId);
            Assert.Equal(new[] { "A02" }, Shop.Column(answer, "mcode"));
            Assert.Equal(new[] { "4.00" }, Shop.Column(answer, "mcountamount"));
            Assert.Equal("checked", answer["remark"]);
            Assert.Equal(documentId, answer["documentId"]);
            Assert.Equal(new[] { "A01", "A02" }, Shop.Column(shop.Call("action=historyDetail&documentStatus=2&documentId=" + documentId), "mcode"));
        }
    }
}
