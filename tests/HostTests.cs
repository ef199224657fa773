/*
 * Checks getCountDate for a shop with no counts, and that pageChange without a langId answers
 * found false and logs the exception.
 */
using System;
using System.IO;
using Xunit;

namespace MonthlyStock.Tests
{
    public class HostTests
    {
        [Fact]
        public void GetCountDate_WithoutACarryForward_AnswersLastMonth()
        {
            var answer = new Shop().Call("action=getCountDate");
            DateTime lastMonth = DateTime.Today.AddMonths(-1);
            Assert.Equal("0", answer["isLastCount"]);
            Assert.Equal("0", answer["isTransfer"]);
            // With nothing carried forward the last count month is the month before today.
            Assert.Equal(lastMonth.Month.ToString(), answer["lastCountMonth"]);
            Assert.Equal(lastMonth.Year.ToString(), answer["lastCountYear"]);
        }

        [Fact]
        public void PageChange_AnswersNotFound_AndWithoutALanguageLogsWhyItHasNoCulture()
        {
            string log = Path.Combine(Shop.LogFolder, "StockCountMonthly.txt");
            // Remembers how long the log already is, so only text written by this call can satisfy
            // the check.
            int logged = File.Exists(log) ? File.ReadAllText(log).Length : 0;
            Assert.Equal(false, new Shop().Call("action=pageChange", null)["found"]);
            Assert.Contains("PageLoad : System.ArgumentNullException", File.ReadAllText(log).Substring(logged));
        }
    }
}
