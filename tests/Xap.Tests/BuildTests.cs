using Xunit;

namespace Xap.Tests
{
    public class BuildTests
    {
        [Fact]
        public void ValmebexAssemblyLoads()
        {
            Assert.Equal("Valmebex", typeof(Valmebex.Threading.Coroutine).Assembly.GetName().Name);
        }
    }
}
