using System;
using Alnovo.Common;
using Alnovo.Common.Data;
using Alnovo.DB.DataLib;
using Xunit;

namespace Alnovo.Tests
{
    public class DataTests
    {
        public DataTests() { TestDb.Ensure(); }

        [Fact]
        public void D7_new_ids_count_up_per_table()
        {
            using (var cn = CDbFuncs.GetConn2())
            {
                long l1 = CLastID.GetNewID(cn, "tb_x");
                long l2 = CLastID.GetNewID(cn, "tb_x");
                Assert.True(l1 > 0);
                Assert.Equal(l1 + 1, l2);
            }
        }
    }
}
