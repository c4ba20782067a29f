using System;
using Alnovo.Common;
using Xunit;

namespace Alnovo.Tests
{
    public class CFuncsTests
    {
        [Fact]
        public void Conversions_give_the_empty_value_for_bad_input()
        {
            Assert.Equal(0, "abc".ToInt());
            Assert.Equal(12.5m, "12.5".ToDbl());
        }
    }
}
