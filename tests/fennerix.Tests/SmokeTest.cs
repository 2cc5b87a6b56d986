using Xunit;

namespace fennerix.Tests
{
	public class SmokeTest
	{
		[Fact]
		public void Runs() { Assert.True(true); }
	}
}
