<%@ Page Language="C#" CodeFile="List.aspx.cs" Inherits="ListPage" %>
<html>
<head runat="server"><title>Items</title></head>
<body>
<form runat="server">
    <asp:ScriptManager ID="sm" runat="server" />
    <aln:CTitleLabel ID="title" runat="server" Text="Items" />
    <span id="visitor"><%= Alnovo.Web.CVisitorInfo.GetData().VisitorIP %></span>
    <a id="new_item" href="<%= NewItemUrl %>">New item</a>
    <div>
        Filter: <asp:TextBox ID="txt_filter" runat="server" />
        Category: <asp:DropDownList ID="cbo_category" runat="server" />
        Pages: <aln:CPageRangeDropDownList ID="cbo_range" runat="server" PageSize="2" />
        <asp:Button ID="btn_search" runat="server" Text="Search" OnClick="btn_search_Click" />
        <asp:Label ID="lbl_count" runat="server" />
    </div>
    <asp:PlaceHolder ID="ph_grid" runat="server" />
    <aln:CMyGridView ID="gv" runat="server" DataSourceID="ods" AllowPaging="true" AllowSorting="true" PageSize="2" AutoGenerateColumns="false">
        <Columns>
            <asp:BoundField DataField="item_name" HeaderText="Name" SortExpression="item_name" />
            <asp:BoundField DataField="price" HeaderText="Price" SortExpression="price" />
        </Columns>
    </aln:CMyGridView>
    <asp:ObjectDataSource ID="ods" runat="server" TypeName="CItemSource" SelectMethod="GetItems" />
    <aln:CWebFileList ID="files" runat="server" />
    <asp:Literal ID="lit_html" runat="server" />
    <asp:Button ID="btn_msg" runat="server" Text="Message" OnClick="btn_msg_Click" />
    <%= Alnovo.Common.CAjax.GetPageEndScript() %>
</form>
</body>
</html>
