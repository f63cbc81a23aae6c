/*
 * Lists, adds, edits and soft-deletes price-group date ranges stored in productpricegroupdate, but
 * only when a ProgramPropertyValue flag is set. Page_Load checks that flag, handles a del query
 * string, and on a first load fills the date boxes for an edit id and renders the list as an HTML
 * string. Adding writes one date row per undeleted price group under a new id, then
 * updateProductPriceGroupData links or copies product prices in productpricegroupdata to that id.
 * Every method uses the connection that Page_Load opens and Page_Unload closes. Errors are written
 * to lbError.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using MySql.Data.MySqlClient;
using System.Text;
using System.Globalization;

public partial class Preferences_listNewProductGroupPriceDate : System.Web.UI.Page
{
    /// <summary>
    /// Starts as an unopened connection and is replaced in Page_Load; the helper methods and click
    /// handlers rely on that replacement having happened.
    /// </summary>
    MySqlConnection conn = new MySqlConnection();
    POSMySQL.POSControl.CDBUtil db = new POSMySQL.POSControl.CDBUtil();
    ClsService.PropertyService property = new ClsService.PropertyService();
    /// <summary>
    /// Used as the header row background in createProductPriceGroupDateTable.
    /// </summary>
    public string columnHeaderColor = "#507093";
    public string summaryColor = "#EBEBEB";

    #region [Page Load AND Unload]
    protected void Page_Load(object sender, EventArgs e)
    {
        // Language 2 makes createProductPriceGroupDateTable show its Thai no-data text; any other
        // value shows English.
        if (Session["LangID"] == null){
            Session["LangID"] = 2;
        }

        try{
            int langid = Convert.ToInt32(Session["LangID"]);
            string id = "0";
            string sql = "";
            DataTable rs = new DataTable();

            // Buttons are reset to add mode on every request; only a first load with an edit id
            // switches them to edit mode below.
            btnAdd.Visible = true;
            btnEdit.Visible = false;
            btnCancel.Visible = false;
            conn = db.EstablishConnection();

            //---Check Permission
            sql = "SELECT * FROM ProgramPropertyValue WHERE ProgramtypeID = 2 AND PropertyID =14 AND KeyID = 1";
            rs = db.List(sql,conn);
            // When no matching property row exists, neither branch runs, so the page shows no list
            // and no permission message.
            if (rs.Rows.Count > 0){
                if (rs.Rows[0]["PropertyValue"].ToString() != "0"){
                    chkPermission.Visible = true;

                    // Deletion runs on postbacks too, before the list is built, and the registered
                    // script then reloads the page without the query string.
                    if (Request.QueryString.Get("del") != null){
                        id = Request.QueryString.Get("del");
                        deleteProductPriceGroupDateData(id);
                    }

                    if (!Page.IsPostBack){
                        // Edit mode loads the chosen range into the date boxes, then the full list
                        // is still rendered below it.
                        if (Request.QueryString.Get("edit") != null){
                            btnAdd.Visible = false;
                            btnEdit.Visible = true;
                            btnCancel.Visible = true;

                            id = Request.QueryString.Get("edit");
                            rs = getProductPriceGroupDateData(id);
                            setProductPriceGroupDate(rs);
                        }

                        // Passing "-1" skips the id filter, so every undeleted range is listed.
                        rs = getProductPriceGroupDateData("-1");
                        lbTable.Text = createProductPriceGroupDateTable(rs, langid);
                    }
                }else{
                    chkPermission.Visible = false;
                    lbPermission.Text = "This feature is not open.";
                }
            }


        }catch (Exception ex){
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }
    }

    protected void Page_Unload(object sender, EventArgs e)
    {
        conn.Close();
    }
    #endregion

    #region [Bind Data]
    /// <summary>
    /// Accepts one or more comma-separated integers, with spaces allowed around each part; "3, 5"
    /// passes, while "", "3,,5" and "3a" fail. Callers use it before putting the id into SQL text.
    /// </summary>
    protected bool isIdList(string id)
    {
        if (id == null || id == ""){
            return false;
        }
        foreach (string part in id.Split(',')){
            int value;
            if (!int.TryParse(part.Trim(), out value)){
                return false;
            }
        }
        return true;
    }

    protected DataTable getProductPriceGroupDateData(string id)
    {
        DataTable rs = new DataTable();
        try{
            // btnAdd_Click writes one row per price group for each date id, and btnEdit_Click
            // updates all of them together, so DISTINCT collapses them to one row per range.
            string sql = "SELECT DISTINCT PriceGroupDateID,FromDate,ToDate FROM productpricegroupdate WHERE deleted=0";

            // An id that is not a valid list returns the empty table instead of querying.
            if (id != "" && id != "-1"){
                if (!isIdList(id)){
                    return rs;
                }
                sql = sql + " AND PriceGroupDateID IN(" + id + ")";
            }
            rs = db.List(sql,conn);

        }catch (Exception ex){
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }
        return rs;
    }

    protected DataTable getNewProductPriceGroupDateID(){
        DataTable rs = new DataTable();
        try
        {
            // Counts distinct ids including deleted ones; the result is the next unused id only
            // while existing ids run 1..n with no gaps, e.g. ids 1,2,3 give 4.
            string sql = "SELECT COUNT(DISTINCT PriceGroupDateID)+1 AS NewPriceGroupDateID FROM productpricegroupdate";

            rs = db.List(sql, conn);

        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }
        return rs;
    }

    protected void setProductPriceGroupDate(DataTable rs)
    {
        try{
            // Only the first row is used, since all rows of one date id carry the same dates.
            if (rs.Rows.Count > 0){
                txtStartDate.Text = Convert.ToDateTime(rs.Rows[0]["FromDate"]).ToString("dd/MM/yyyy", new CultureInfo("en-GB"));
                txtEndDate.Text = Convert.ToDateTime(rs.Rows[0]["ToDate"]).ToString("dd/MM/yyyy", new CultureInfo("en-GB"));
            }
        }catch (Exception ex){
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }
    }
    #endregion

    #region [Delete Data]
    protected void deleteProductPriceGroupDateData(string id)
    {
        string sql = "";
        string alertStr = "";
        try{
            if (id != "" && isIdList(id)){
                // Soft delete: the rows stay in the table but drop out of
                // getProductPriceGroupDateData, which filters on deleted=0.
                sql = "UPDATE productpricegroupdate SET Deleted=1 WHERE PriceGroupDateID=" + id + ";";

                db.sqlExecute(sql, conn);

                alertStr = "alert('Delete Success.');location.replace('listNewProductGroupPriceDate.aspx');";
            }

        }
        catch (Exception ex){
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        // Registered even when alertStr is empty, in which case the page simply stays as it is.
        ScriptManager.RegisterStartupScript(this, GetType(), "reference_script", alertStr, true);
    }

    /// <summary>
    /// Ties product prices to a new date id in two steps: first it claims rows of the given groups
    /// that still have PriceGroupDateID 0; if none were claimed, it copies each group's latest
    /// dated prices under the new id with fresh ProductPriceID values.
    /// </summary>
    protected void updateProductPriceGroupData(string priceGroupDateId, string priceGroupIds){
        string sql = "";
        int newProductPriceId = 0;
        int i = 0;
        StringBuilder strSql = new StringBuilder();

        DataTable rsData = new DataTable();
        DataTable rs = new DataTable();

        try
        {
            // DISTINCT gives one row per group, and each produces its own UPDATE; all of them are
            // sent as one batch.
            sql = "SELECT DISTINCT PriceGroupDateID,PriceGroupID FROM productpricegroupdata WHERE PriceGroupID IN(" + priceGroupIds + ") AND PriceGroupDateID = 0";
            rsData = db.List(sql, conn);
            if (rsData.Rows.Count > 0)
            {
                strSql = new StringBuilder();
                for (int j = 0; j < rsData.Rows.Count; j++)
                {
                    strSql.Append("\r\n UPDATE productpricegroupdata SET PriceGroupDateID=" + priceGroupDateId); 
                    strSql.Append("\r\n WHERE PriceGroupID=" + rsData.Rows[j]["PriceGroupID"].ToString() + " AND PriceGroupDateID=0;"); 
                }
                
                db.sqlExecute(strSql.ToString(), conn);
            }


            sql = "SELECT * FROM productpricegroupdata WHERE PriceGroupDateID = " + priceGroupDateId;
            rsData = db.List(sql, conn);
            // Copying only happens when the claim step found no undated rows, so a date id never
            // gets both claimed and copied prices.
            if (rsData.Rows.Count == 0)
            {
                // The correlated subquery keeps, for each group, only rows of that group's highest
                // date id. The new id cannot match it, because the check above found no rows for
                // it.
                sql = "SELECT * FROM productpricegroupdata p WHERE PriceGroupID IN(" + priceGroupIds + ") AND PriceGroupDateID = (SELECT MAX(PriceGroupDateID) FROM productpricegroupdata WHERE PriceGroupID = p.PriceGroupID)";
                rsData = db.List(sql, conn);

                sql = "SELECT MAX(ProductPriceID) AS MaxProductPriceID FROM productpricegroupdata";
                rs = db.List(sql, conn);
                // An empty MAX means the table has no rows, so numbering starts from 0 and the
                // first copied row gets ProductPriceID 1.
                if (rs.Rows[0]["MaxProductPriceID"].ToString() != ""){
                    newProductPriceId = Convert.ToInt32(rs.Rows[0]["MaxProductPriceID"]);
                }

                strSql = new StringBuilder();
                for (int j = 0; j < rsData.Rows.Count; j++)
                {
                    newProductPriceId = newProductPriceId + 1;
                    // Rows are split into INSERT statements of at most 1000 value tuples; i resets
                    // so the first tuple of each batch has no leading comma. With 2500 rows,
                    // batches cover j 0–999, 1000–1999 and 2000–2499.
                    if (j % 1000 == 0)
                    {
                        i = 0;
                        strSql.Append("\r\n INSERT INTO productpricegroupdata(PriceGroupDateID,PriceGroupID,ProductPriceID,ProductID,ProductPrice,MainPrice,SaleMode,PriceRemark,PrepaidPrice,AddingFromBranch)");
                        strSql.Append("\r\n VALUES");
                    }
                    if (i != 0)
                    {
                        strSql.Append("\r\n ,");
                    }

                    // Copied rows get MainPrice 1, a NULL PriceRemark, and 0 for PrepaidPrice and
                    // AddingFromBranch; an empty source ProductPrice becomes SQL NULL.
                    strSql.Append("("
                                + priceGroupDateId + ","
                                + rsData.Rows[j]["PriceGroupID"].ToString() + ","
                                + newProductPriceId + ","
                                + rsData.Rows[j]["ProductID"].ToString() + ","
                                + (rsData.Rows[j]["ProductPrice"].ToString() == "" ? "NULL" : rsData.Rows[j]["ProductPrice"].ToString()) + ",1," // Main Price
                                + rsData.Rows[j]["SaleMode"].ToString() + ","
                                + "NULL"
                                + ",0,0)");

                    // Closes a batch at its 1000th tuple or at the last row, matching the headers
                    // opened at multiples of 1000.
                    if ((j != 0 && j % 1000 == 999) || j == rsData.Rows.Count - 1)
                    {
                        strSql.Append("\r\n ;");
                    }
                    i++;
               }

                // Empty when the source query returned no rows, so no statement is sent.
                if (strSql.ToString() != "")
                {
                    db.sqlExecute(strSql.ToString(), conn);
                }
            }
        }
        catch (Exception ex){
            lbError.Text = ex.Message + " : " + ex.StackTrace;
            // Rethrown so btnAdd_Click's catch skips its success alert; the date rows were already
            // sent by an earlier separate sqlExecute call.
            throw;
        }
    }
    #endregion

    #region [Save Data]
    /// <summary>
    /// Needs at least one undeleted price group. It inserts the new range for every group, then
    /// hands the same id and the group list to updateProductPriceGroupData.
    /// </summary>
    protected void btnAdd_Click(object sender, EventArgs e)
    {
        string startDate = txtStartDate.Text;
        string endDate = txtEndDate.Text;
        string sql = "";
        string alertStr = "";
        string priceGroupIds = "";
        int priceGroupDateId = 0;
        StringBuilder strSql = new StringBuilder();

        DataTable rsPriceGroup = new DataTable();
        DataTable rs = new DataTable();

        try
        {
            // Verify product price group
            sql = "SELECT * FROM productpricegroup WHERE deleted=0";
            rsPriceGroup = db.List(sql, conn);
            if (rsPriceGroup.Rows.Count > 0)
            {
                rs = getNewProductPriceGroupDateID();
                if (rs.Rows.Count > 0)
                {
                    priceGroupDateId = Convert.ToInt32(rs.Rows[0]["NewPriceGroupDateID"]);

                    strSql = new StringBuilder();
                    priceGroupIds = "";
                    for (int i = 0; i < rsPriceGroup.Rows.Count; i++){
                        strSql.Append("\r\n INSERT INTO productpricegroupdate(PriceGroupDateID,PriceGroupID,FromDate,ToDate,Deleted)");
                        strSql.Append("\r\n VALUES(" 
                                        + priceGroupDateId + ","
                                        + rsPriceGroup.Rows[i]["PriceGroupID"].ToString() + ",'"
                                        + Convert.ToDateTime(startDate).ToString("yyyy-MM-dd") + "','"
                                        + Convert.ToDateTime(endDate).ToString("yyyy-MM-dd") + "',0);"
                                     );

                        // Builds a list such as "1,2,5" for the IN clauses in
                        // updateProductPriceGroupData.
                        if (i != 0){
                            priceGroupIds = priceGroupIds + ",";
                        }
                        priceGroupIds = priceGroupIds + rsPriceGroup.Rows[i]["PriceGroupID"].ToString();
                    }
                    db.sqlExecute(strSql.ToString(), conn);

                    // Update productpricegroupdata table
                    updateProductPriceGroupData(priceGroupDateId.ToString(), priceGroupIds);

                    alertStr = "alert('Add data success.');location.replace('listNewProductGroupPriceDate.aspx');";
                }
            }
            else
            {
                // With no price groups, no range is written and the browser is sent to the price
                // group page instead.
                alertStr = "alert('Please add price group before.');location.replace('listNewProductGroupPrice.aspx');";
            }
        }
        catch (Exception ex){
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        ScriptManager.RegisterStartupScript(this, GetType(), "reference_script", alertStr, true);
    }
    
    /// <summary>
    /// Updates the dates on every row of the edited id, one row per price group. An invalid or
    /// missing edit id leaves alertStr empty, so no change is made and no alert is shown.
    /// </summary>
    protected void btnEdit_Click(object sender, EventArgs e)
    {
        string startDate = txtStartDate.Text;
        string endDate = txtEndDate.Text;
        string sql = "";
        string alertStr = "";
        string id = "0";
        try
        {
            if (Request.QueryString.Get("edit") != null){
                id = Request.QueryString.Get("edit");

                if (isIdList(id)){
                    sql = "UPDATE productpricegroupdate SET FromDate='" + Convert.ToDateTime(startDate).ToString("yyyy-MM-dd") + "',";
                    sql = sql + "\r\n ToDate='" + Convert.ToDateTime(endDate).ToString("yyyy-MM-dd") + "'";
                    sql = sql + "\r\n WHERE PriceGroupDateID=" + id + ";";
                    db.sqlExecute(sql, conn);

                    alertStr = "alert('Edit success.');location.replace('listNewProductGroupPriceDate.aspx');";
                }
            }
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        ScriptManager.RegisterStartupScript(this, GetType(), "reference_script", alertStr, true);
    }

    protected void btnCancel_Click(object sender, EventArgs e)
    {
        // Reloading without a query string leaves edit mode and clears the date boxes.
        Response.Redirect("listNewProductGroupPriceDate.aspx");
    }

    #endregion

    #region [Create Table]
    /// <summary>
    /// Returns the list as raw HTML for lbTable. On an error it returns whatever was built so far
    /// and shows the message in lbError.
    /// </summary>
    protected string createProductPriceGroupDateTable(DataTable rs, int lang){
        string tableStr = "";
        string noData = "No data.";

        try{
            if (lang == 2){
                noData = "ไม่มีข้อมูล";
            }

            tableStr += "<table>";
            tableStr += "<tr class='smallTdHeader' style='min-width: 980px; color: White; background-color: " + columnHeaderColor + ";font-weight: bold; height: 40px;'>";
            tableStr += "<th align='center' style='min-width: 60px;'>#</th>";
            tableStr += "<th align='center' style='min-width: 150px;'>Start Date</th>";
            tableStr += "<th align='center' style='min-width: 150px;'>End Date</th>";
            tableStr += "<th align='center' style='min-width: 60px;'>Edit</th>";
            tableStr += "<th align='center' style='min-width: 60px;'>Delete</th>";
            tableStr += "</tr>";

            if (rs.Rows.Count == 0){
                tableStr += "<tr style='min-width:980px;height: 23px;'>";
                tableStr += "<td colspan='5' align='center'>" + noData + "</td>";
                tableStr += "</tr>";
            }else{
                for (int i = 0; i < rs.Rows.Count; i++){
                    tableStr += "<tr>";
                    tableStr += "<td align='center' style='padding-left:10px;'>" + rs.Rows[i]["PriceGroupDateID"].ToString() + "</td>";
                    // Dates are shown as day, full English month name and year, using the en-GB
                    // culture.
                    tableStr += "<td align='center'>" + Convert.ToDateTime(rs.Rows[i]["FromDate"].ToString()).ToString("dd MMMM yyyy", new CultureInfo("en-GB")) + "</td>";
                    tableStr += "<td align='center'>" + Convert.ToDateTime(rs.Rows[i]["ToDate"].ToString()).ToString("dd MMMM yyyy", new CultureInfo("en-GB")) + "</td>";
                    // The links send the id back as an edit or del query string, which Page_Load
                    // handles. The delete link first asks the browser for confirmation.
                    tableStr += "<td align='center' style='padding-left:10px;'><a href='listNewProductGroupPriceDate.aspx?edit=" + rs.Rows[i]["PriceGroupDateID"].ToString() + "'>Edit</a></td>";
                    tableStr += "<td align='center' style='padding-left:10px;'><a href='listNewProductGroupPriceDate.aspx?del=" + rs.Rows[i]["PriceGroupDateID"].ToString() + "' OnClick='return confirm(\"Do you want to delete?\");'>Delete</a></td>";
                    tableStr += "</tr>";
                }
            }
            tableStr += "</table>";

        }catch (Exception ex){
            lbError.Text =  ex.Message + " : " + ex.StackTrace;
        }
        return tableStr;
    }
    #endregion 
}
