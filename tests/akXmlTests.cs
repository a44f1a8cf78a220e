/*
 * Exercises akXml.myXmlMan: Open then Search2 lists the matching elements' text in order, OpenText
 * replaces the document, and Save writes it to the file last opened; Search2 with no document
 * shows one box and leaves the list empty.
 */
using System.IO;
using Xunit;

namespace ak.Tests
{
	public class akXmlTests
	{
		[Fact]
		public void myXmlManOpensSearchesAndSavesToTheOpenedFile()
		{
			File.WriteAllText("akxml.xml", "<r><i>a</i><j>x</j><i>b</i></r>");
			akXml xml1 = new akXml();
			xml1.myXmlMan(akXmlCmd.Open, "akxml.xml");
			xml1.myXmlMan(akXmlCmd.Search2, "i");
			Assert.Equal(new object[] { "a", "b" }, xml1.myXmlList().ToArray());

			xml1.myXmlMan(akXmlCmd.OpenText, "<s>c</s>");
			xml1.myXmlMan(akXmlCmd.Save, "");
			Assert.Contains("<s>c</s>", File.ReadAllText("akxml.xml"));
		}

		[Fact]
		public void myXmlManSearch2WithoutADocumentShowsABox()
		{
			akXml xml1 = new akXml();
			Assert.Equal(new[] { "myXmlMan.Search2" }, Boxes.myRun(() => xml1.myXmlMan(akXmlCmd.Search2, "i")));
			Assert.Empty(xml1.myXmlList());
		}
	}
}
