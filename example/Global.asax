<%@ Application Language="C#" %>
<script runat="server">
    // A new database is made from the library's schema and the example's own tables.
    void Application_Start(object sender, EventArgs e)
    {
        string sDir = Server.MapPath("~/App_Data");
        if (System.IO.File.Exists(System.IO.Path.Combine(sDir, "alnovo.db"))) return;
        using (var cn = Alnovo.Common.CDbFuncs.GetConn2())
        {
            foreach (string sFile in new[] { "schema.sql", "example.sql" })
            {
                string sql = System.IO.File.ReadAllText(System.IO.Path.Combine(sDir, sFile));
                foreach (string stm in System.Text.RegularExpressions.Regex.Split(sql, @";\s*\n"))
                {
                    if (System.Text.RegularExpressions.Regex.Replace(stm, "--.*", "").Trim().Length > 0)
                        Alnovo.Common.CDbFuncs.ExecSql(cn, null, stm);
                }
            }
        }
    }
</script>
