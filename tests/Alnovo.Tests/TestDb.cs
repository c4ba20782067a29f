using System;
using System.IO;
using System.Text.RegularExpressions;
using Alnovo.Common;

namespace Alnovo.Tests
{
    /// <summary>
    /// A new database for the run, made from src/DB/schema.sql through the connection that the
    /// test config names.
    /// </summary>
    public static class TestDb
    {
        private static readonly object _lock = new object();
        private static bool _created;

        public static void Ensure()
        {
            lock (_lock)
            {
                if (_created) return;
                string sFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "alnovo_test.db");
                if (File.Exists(sFile)) File.Delete(sFile);
                string sql = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql"));
                using (var cn = CDbFuncs.GetConn2())
                {
                    foreach (string stm in Regex.Split(sql, @";\s*\n"))
                    {
                        if (Regex.Replace(stm, @"--.*", "").Trim().Length > 0) CDbFuncs.ExecSql(cn, null, stm);
                    }
                }
                _created = true;
            }
        }
    }
}
