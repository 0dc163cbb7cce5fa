using FMRadio.Core;
using Xunit;

namespace Tests
{
    public class MergerTests
    {
        [Fact]
        public void Smoke()
        {
            Assert.Equal(2, new Merger("a b", "a c").WordsInOriginalFile);
        }
    }
}
