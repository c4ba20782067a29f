<%@ Page Language="C#" %>
<%-- Sign-in stand-in: no password check; it keeps the user object in session as the library expects. --%>
<script runat="server">
    protected void sign_in_Click(object sender, EventArgs e)
    {
        Alnovo.Common.CFuncs.SetSessionParam(Alnovo.Common.CConst.USER_OBJ, new Alnovo.Security.CUserBase { LoginID = login_id.Text, UserID = 1 });
        string url = Alnovo.Web.CUrl.GetUrlRequest();
        Alnovo.Web.CUrl.ClearUrlRequest();
        Alnovo.Web.CUrl.Redirect(string.IsNullOrEmpty(url) ? "List.aspx" : url);
    }
</script>
<html>
<head><title>Sign in</title></head>
<body>
<form runat="server">
    Login: <asp:TextBox ID="login_id" runat="server" />
    <asp:Button ID="sign_in" runat="server" Text="Sign in" OnClick="sign_in_Click" />
</form>
</body>
</html>
