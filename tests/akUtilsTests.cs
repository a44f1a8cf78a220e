/*
 * Checks that myStrEnc2 returns the expected bytes for code page 932, and for 99999 shows one box
 * and returns an empty array.
 */
using Xunit;

namespace ak.Tests
{
	public class akUtilsTests
	{
		[Fact]
		public void myStrEnc2EncodesInTheCodePageOrShowsABox()
		{
			akUtils utils1 = new akUtils();
			Assert.Equal(new byte[] { 0x93, 0xFA, 0x96, 0x7B }, utils1.myStrEnc2("日本", 932));

			byte[] bytes1 = null;
			Assert.Equal(new[] { "myStrEnc2" }, Boxes.myRun(() => bytes1 = utils1.myStrEnc2("日本", 99999)));
			Assert.Empty(bytes1);
		}
	}
}
