/*
 * Test helper that gives each test a shop of its own in the page's MySQL database and calls the
 * page over HTTP. The static constructor seeds units and staff and finds the highest shop id
 * already used; each Shop then takes the next id and inserts its document types and materials, and
 * Document inserts documents with lines. Call sends a query and turns the JSON answer into
 * dictionaries that Rows and Column read. Tests run one at a time, as the assembly attribute sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MonthlyStock.Tests
{
    /// <summary>
    /// A shop of one test's own in the page's database (its document types, a material counted in boxes of 12 pieces
    /// and one counted in pieces), and the page's JSON answers for it.
    /// </summary>
    public class Shop
    {
        const string ConnectionString = "Server=127.0.0.1;Port=3306;Database=monthlystock;Uid=monthlystock;Pwd=monthlystock;CharSet=utf8mb4";
        static readonly string PageUrl = Environment.GetEnvironmentVariable("PAGE_URL") ?? "http://127.0.0.1:8071/Inventory/DataXML/MonthlyStockDataXML.aspx";
        /// <summary>
        /// Folder the page writes its log files to, reached from the test output folder.
        /// </summary>
        public static readonly string LogFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/LogFiles");
        public static readonly CultureInfo Thai = new CultureInfo("th-TH");
        /// <summary>
        /// Highest shop id handed out so far; seeded from the database so ids from earlier runs are
        /// not reused.
        /// </summary>
        static int lastShopId;

        public readonly int Id;
        public readonly int Box;
        public readonly int Piece;
        public string ContentType;

        static Shop()
        {
            Execute("REPLACE INTO Units VALUES (1, 'กล่อง'), (2, 'ชิ้น'); " +
                    "REPLACE INTO Staffs VALUES (1, 'S001', 'สมชาย', 'ใจดี'), (2, 'S002', 'Jane', 'Doe')");
            // COALESCE gives 0 on an empty table, so the first shop is 1.
            lastShopId = Convert.ToInt32(Scalar("SELECT COALESCE(MAX(ShopID), 0) FROM DocumentType"));
        }

        public Shop(bool withMaterials = true)
        {
            Id = Interlocked.Increment(ref lastShopId);
            // Material ids come from the shop id, so shops never share one: shop 7 has 71 and 72.
            Box = Id * 10 + 1;
            Piece = Id * 10 + 2;
            // Types 1 and 2 have names in languages 1 and 2, types 7 and 10 only in language 1;
            // the last value is 1 for receipts, -1 for stock-outs and 0 for the other two.
            Execute("INSERT INTO DocumentType VALUES (1, @shop, 1, 'ใบรับสินค้า', 1), (1, @shop, 2, 'Goods receipt', 1), " +
                    "(2, @shop, 1, 'ใบตัดสต๊อก', -1), (2, @shop, 2, 'Stock out', -1), (7, @shop, 1, 'นับสต๊อก', 0), (10, @shop, 1, 'ยกยอด', 0)", "@shop", Id);
            if (withMaterials)
            {
                Execute("INSERT INTO Materials VALUES (@box, @shop, 'A01', 'น้ำปลา', 2, 1, 12), (@piece, @shop, 'A02', 'Sugar', 2, 2, 1)",
                        "@box", Box, "@piece", Piece, "@shop", Id);
            }
        }

        /// <summary>A document of this shop with lines given as material, unit, amount; returns its id.</summary>
        public int Document(int typeId, string date, int status, params decimal[] lines)
        {
            DateTime documentDate = DateTime.Parse(date, CultureInfo.InvariantCulture);
            // The insert and SELECT LAST_INSERT_ID() run as one command on one connection, so the
            // id read is this insert's.
            int documentId = Convert.ToInt32(Scalar("INSERT INTO Document (ShopID, DocumentTypeID, DocumentYear, DocumentMonth, DocumentDate, " +
                "DocumentStatus, ProductLevelID, InputBy) VALUES (@shop, @type, @year, @month, @date, @status, @shop, 1); SELECT LAST_INSERT_ID()",
                "@shop", Id, "@type", typeId, "@year", documentDate.Year, "@month", documentDate.Month, "@date", documentDate, "@status", status));
            // Lines are read in threes, e.g. (Box, 2, 18) is 18 of unit 2; material and unit are
            // cast from decimal to int.
            for (int i = 0; i < lines.Length; i += 3)
            {
                Execute("INSERT INTO DocDetail (DocumentID, ShopID, MaterialID, UnitID, ProductAmount) VALUES (@document, @shop, @material, @unit, @amount)",
                        "@document", documentId, "@shop", Id, "@material", (int)lines[i], "@unit", (int)lines[i + 1], "@amount", lines[i + 2]);
            }
            return documentId;
        }

        /// <summary>The page's answer to a request for this shop (StaffID 1 unless given; no langId where it is null).</summary>
        public Dictionary<string, object> Call(string query, string langId = "1")
        {
            WebClient client = new WebClient { Encoding = Encoding.UTF8 };
            string answer = client.DownloadString(PageUrl + "?" + query + "&invId=" + Id + (query.Contains("StaffID=") ? "" : "&StaffID=1") +
                                                  (langId == null ? "" : "&langId=" + langId));
            ContentType = client.ResponseHeaders["Content-Type"];
            // JavaScriptSerializer gives JSON objects as Dictionary<string, object>, arrays as
            // ArrayList and whole numbers as int, which is why tests cast documentId to int and
            // Rows casts through IEnumerable.
            return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(answer);
        }

        public static List<Dictionary<string, object>> Rows(Dictionary<string, object> answer)
        {
            return ((IEnumerable)answer["rows"]).Cast<Dictionary<string, object>>().ToList();
        }

        /// <summary>One field of every row of an answer.</summary>
        public static string[] Column(Dictionary<string, object> answer, string name)
        {
            return Rows(answer).Select(row => row[name].ToString()).ToArray();
        }

        public int DocumentId(string query)
        {
            // Throws if the answer has no documentId or it is not a whole number.
            return (int)Call(query)["documentId"];
        }

        public static int Number(string sql, params object[] namesAndValues)
        {
            return Convert.ToInt32(Scalar(sql, namesAndValues));
        }

        public static object Scalar(string sql, params object[] namesAndValues)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                conn.Open();
                MySqlCommand command = new MySqlCommand(sql, conn);
                // Arguments come in name, value pairs.
                for (int i = 0; i < namesAndValues.Length; i += 2)
                {
                    command.Parameters.AddWithValue((string)namesAndValues[i], namesAndValues[i + 1]);
                }
                // Returns the first column of the first row of the first result, or null when
                // there is none.
                return command.ExecuteScalar();
            }
        }

        public static void Execute(string sql, params object[] namesAndValues)
        {
            Scalar(sql, namesAndValues);
        }
    }
}
