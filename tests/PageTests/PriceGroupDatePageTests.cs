/*
 * Tests a Web Forms page over HTTP, checking both the HTML it returns and the MySQL rows it leaves
 * behind. xUnit runs the constructor before each test, and it empties the tables and turns the
 * feature switch on. Sql seeds and reads those tables directly, while Get and Press send the
 * requests. Press posts the form back with the "__" hidden fields taken from a fresh GET, so the
 * page accepts the postback. Each test seeds rows, acts through the page, then compares query
 * output in the "a|b;c|d" shape that Sql builds.
 */
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using MySql.Data.MySqlClient;
using Xunit;

// Drives listNewProductGroupPriceDate.aspx as `run.sh start` serves it, on the database of web.config.
public class PriceGroupDatePageTests
{
    const string Url = "http://127.0.0.1:8080/Preference/listNewProductGroupPriceDate.aspx";
    const string Prices = "INSERT INTO productpricegroupdata(ProductPriceID,PriceGroupDateID,PriceGroupID,ProductID,ProductPrice) VALUES ";
    /// <summary>
    /// The dates are cast to CHAR so they read back as "yyyy-MM-dd" text, whatever the local
    /// DateTime format. Ordering by range ID, then group, keeps the joined output stable.
    /// </summary>
    const string Ranges = "SELECT PriceGroupDateID,PriceGroupID,CAST(FromDate AS CHAR),CAST(ToDate AS CHAR),Deleted FROM productpricegroupdate ORDER BY 1,2";
    /// <summary>
    /// The cookie container carries cookies set by the GET in Press over to its POST.
    /// </summary>
    readonly HttpClient web = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });

    // Each test starts from empty tables, with the feature open.
    public PriceGroupDatePageTests() =>
        Sql("DROP TRIGGER IF EXISTS refuse_prices; DELETE FROM productpricegroup; DELETE FROM productpricegroupdate; DELETE FROM productpricegroupdata;"
            + "DELETE FROM ProgramPropertyValue; INSERT INTO ProgramPropertyValue VALUES (2,14,1,'1')");

    /// <summary>
    /// CallerFilePath is filled in at compile time with this source file's path, so web.config is
    /// found relative to the source tree and not the working directory. The first &lt;add&gt;
    /// element's connectionString is the one used.
    /// </summary>
    static string ConnectionString([CallerFilePath] string here = "") =>
        XDocument.Load(Path.Combine(Path.GetDirectoryName(here)!, "../../src/TELSANIA/web.config"))
            .Descendants("add").First().Attribute("connectionString")!.Value;

    // Runs the SQL; answers the rows read, fields joined by '|' and rows by ';'.
    static string Sql(string sql)
    {
        using var conn = new MySqlConnection(ConnectionString());
        conn.Open();
        // Only the first result set is read, so a batch of statements that returns no rows yields
        // "".
        using var reader = new MySqlCommand(sql, conn).ExecuteReader();
        var rows = new List<string>();
        while (reader.Read())
            rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader[i].ToString())));
        return string.Join(";", rows);
    }

    string Get(string query = "") => web.GetStringAsync(Url + query).Result;

    // Fetches the page, then posts its form back with the two dates and the button pressed.
    string Press(string button, string query = "", string start = "", string end = "")
    {
        // This picks up the hidden "__" fields and HTML-decodes their values, because the page
        // expects them posted back exactly as it issued them.
        var form = Regex.Matches(Get(query), "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        form["txtStartDate"] = start;
        form["txtEndDate"] = end;
        // The button's name must be present as a form key for the page to treat that button as
        // pressed.
        form[button] = button;
        return web.PostAsync(Url + query, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
    }

    [Fact]
    public void List_ShowsStoredRangesOrNoData()
    {
        Assert.Contains("ไม่มีข้อมูล", Get());
        Sql("INSERT INTO productpricegroupdate VALUES (1,1,'2027-01-01','2027-01-31',0),(2,1,'2027-02-01','2027-02-28',0)");
        string page = Get();
        Assert.DoesNotContain("ไม่มีข้อมูล", page);
        // Stored dates are listed in "dd MMMM yyyy" form.
        foreach (string date in new[] { "01 January 2027", "31 January 2027", "01 February 2027", "28 February 2027" })
            Assert.Contains("<td align='center'>" + date + "</td>", page);
        Assert.Contains("?edit=2'>Edit</a>", page);
    }

    [Fact]
    public void Add_DatesEachGroupNotDeletedAndGivesUndatedPricesTheNewId()
    {
        Sql("INSERT INTO productpricegroup VALUES (1,0),(2,0),(3,1);"
            + "INSERT INTO productpricegroupdate VALUES (1,1,'2026-01-01','2026-12-31',1);"
            + Prices + "(1,0,1,100,50),(2,0,2,100,45),(3,1,1,100,40)");
        // Groups 1 and 2 are the rows with 0 in their second column. Group 3 has 1 there and gets
        // no range. The new range takes ID 2, one above the existing ID 1, even though range 1 is
        // marked deleted.
        Assert.Contains("alert('Add data success.')", Press("btnAdd", "", "01/01/2027", "31/01/2027"));
        Assert.Equal("1|1|2026-01-01|2026-12-31|1;2|1|2027-01-01|2027-01-31|0;2|2|2027-01-01|2027-01-31|0", Sql(Ranges));
        // Prices 1 and 2 had range 0, so they move to the new ID 2. Price 3 already belonged to
        // range 1 and keeps it.
        Assert.Equal("1|2;2|2;3|1", Sql("SELECT ProductPriceID,PriceGroupDateID FROM productpricegroupdata ORDER BY 1"));
    }

    [Fact]
    public void Add_WithNoUndatedPricesCopiesTheGroupsLatestPricesUnderTheNewIdOrShowsTheCopysError()
    {
        Sql("INSERT INTO productpricegroup VALUES (1,0),(2,0);"
            + "INSERT INTO productpricegroupdate VALUES (1,1,'2026-01-01','2026-06-30',0),(1,2,'2026-01-01','2026-06-30',0),"
            + "(2,1,'2026-07-01','2026-12-31',0),(2,2,'2026-07-01','2026-12-31',0);"
            + Prices + "(5,1,1,100,50),(6,1,2,101,NULL),(7,2,1,100,55),(8,2,2,101,NULL)");
        Assert.Contains("alert('Add data success.')", Press("btnAdd", "", "01/01/2027", "31/01/2027"));
        // The new range is ID 3. Prices 7 and 8 come from range 2, the latest one, and are copied
        // as prices 9 and 10 with MainPrice 1. Price 10 keeps its NULL.
        Assert.Equal("5|1|1|100|50.0000|0;6|1|2|101||0;7|2|1|100|55.0000|0;8|2|2|101||0;9|3|1|100|55.0000|1;10|3|2|101||1",
            Sql("SELECT ProductPriceID,PriceGroupDateID,PriceGroupID,ProductID,ProductPrice,MainPrice FROM productpricegroupdata ORDER BY 1"));

        // This trigger makes every price insert fail, so the copy step's error surfaces on the
        // page.
        Sql("CREATE TRIGGER refuse_prices BEFORE INSERT ON productpricegroupdata FOR EACH ROW SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT='refused'");
        string page = Press("btnAdd", "", "01/02/2027", "28/02/2027");
        Assert.Contains("<span id=\"lbError\">refused", page);
        Assert.DoesNotContain("Add data success.", page);
    }

    [Fact]
    public void Add_WithNoPriceGroupOrABadStartDateWritesNothing()
    {
        Assert.Contains("alert('Please add price group before.')", Press("btnAdd", "", "01/01/2027", "31/01/2027"));
        Sql("INSERT INTO productpricegroup VALUES (1,0)");
        // Month 13 makes the start date invalid, so an error is shown and no range row is written.
        string page = Press("btnAdd", "", "31/13/2027", "31/01/2027");
        Assert.Matches("<span id=\"lbError\">\\S", page);
        Assert.DoesNotContain("Add data success.", page);
        Assert.Equal("", Sql(Ranges));
    }

    [Fact]
    public void Edit_FillsTheFieldsAndSavesTheNewDates()
    {
        Sql("INSERT INTO productpricegroupdate VALUES (1,1,'2027-01-01','2027-01-31',0),(1,2,'2027-01-01','2027-01-31',0),(2,1,'2027-02-01','2027-02-28',0)");
        string page = Get("?edit=1");
        Assert.Contains("value=\"01/01/2027\" name=\"txtStartDate\"", page);
        Assert.Contains("value=\"31/01/2027\" name=\"txtEndDate\"", page);
        Assert.Contains("alert('Edit success.')", Press("btnEdit", "?edit=1", "05/01/2027", "20/01/2027"));
        // The edit rewrites the dates on every group row of range 1 and leaves range 2 as it was.
        Assert.Equal("1|1|2027-01-05|2027-01-20|0;1|2|2027-01-05|2027-01-20|0;2|1|2027-02-01|2027-02-28|0", Sql(Ranges));
        page = Press("btnCancel", "?edit=1");
        Assert.Contains("name=\"btnAdd\"", page);
        Assert.DoesNotContain("name=\"btnEdit\"", page);
    }

    [Fact]
    public void Delete_MarksTheRangeDeletedAndItLeavesTheList()
    {
        Sql("INSERT INTO productpricegroupdate VALUES (1,1,'2027-01-01','2027-01-31',0),(2,1,'2027-02-01','2027-02-28',0)");
        // Deleting sets the Deleted flag to 1; the row stays in the table.
        Assert.Contains("alert('Delete Success.')", Get("?del=1"));
        Assert.Equal("1|1;2|0", Sql("SELECT PriceGroupDateID,Deleted FROM productpricegroupdate ORDER BY 1"));
        string page = Get();
        Assert.DoesNotContain("?edit=1'", page);
        Assert.Contains("?edit=2'", page);
    }

    [Fact]
    public void FeatureSwitchedOff_ShowsNotOpenAndNoTable()
    {
        Sql("UPDATE ProgramPropertyValue SET PropertyValue='0'; INSERT INTO productpricegroupdate VALUES (1,1,'2027-01-01','2027-01-31',0)");
        string page = Get();
        Assert.Contains("This feature is not open.", page);
        Assert.DoesNotContain("<table>", page);
    }

    [Fact]
    public void EditOrDeleteIdThatIsNotANumber_ChangesNothing()
    {
        Sql("INSERT INTO productpricegroupdate VALUES (1,1,'2027-01-01','2027-01-31',0)");
        // "2-1" would equal range 1 if it were evaluated as arithmetic, so the unchanged row below
        // shows it was not acted on.
        Assert.DoesNotContain("Delete Success.", Get("?del=2-1"));
        Assert.DoesNotContain("Edit success.", Press("btnEdit", "?edit=2-1", "05/01/2027", "20/01/2027"));
        Assert.Equal("1|1|2027-01-01|2027-01-31|0", Sql(Ranges));
    }
}
