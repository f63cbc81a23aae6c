<%@ Page Language="C#" AutoEventWireup="true" CodeFile="listNewProductGroupPriceDate.aspx.cs" Inherits="Preferences_listNewProductGroupPriceDate" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Product Price Group Date</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:Label ID="lbPermission" runat="server" />
        <asp:Panel ID="chkPermission" runat="server">
            Start Date <asp:TextBox ID="txtStartDate" runat="server" />
            End Date <asp:TextBox ID="txtEndDate" runat="server" />
            <asp:Button ID="btnAdd" runat="server" Text="Add" OnClick="btnAdd_Click" />
            <asp:Button ID="btnEdit" runat="server" Text="Edit" OnClick="btnEdit_Click" />
            <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
            <br />
            <asp:Label ID="lbTable" runat="server" />
        </asp:Panel>
        <asp:Label ID="lbError" runat="server" />
    </form>
</body>
</html>
