/*
 * Checks WordComparer's wildcard matching both through its static Compare and through an instance
 * built on the text, which must agree. Each assert pairs a text with a pattern.
 */
using IPFilterGUI;
using Xunit;

namespace IPFilter.Tests
{
	/// <summary>
	/// The IP monitor's process filter, as its tool tip describes it.
	/// </summary>
	public class WordComparerTests
	{
		[Fact]
		public void WildcardsMatchAsTheToolTipDescribes()
		{
			// * matches any run of characters, including none, and ? exactly one; the whole text
			// must match.
			Assert.True(WordComparer.Compare("abc", "abc*"));
			Assert.True(WordComparer.Compare("1234 telnet", "*telnet*"));
			Assert.True(WordComparer.Compare("xxabc", "*abc*"));
			Assert.True(WordComparer.Compare("aaab", "*aab"));
			Assert.True(WordComparer.Compare("xaaabx", "*aab*"));
			Assert.True(WordComparer.Compare("Telnet.exe", "t?lnet.*"));
			Assert.True(WordComparer.Compare("a*b", "a/*b"));
			Assert.True(WordComparer.Compare("a\rb", "a%000Db"));
			Assert.True(WordComparer.Compare("abcdef", "ab^0002ef"));
			Assert.False(WordComparer.Compare("abc", "abc?"));
			Assert.False(WordComparer.Compare("abd", "*abc*"));
			Assert.False(WordComparer.Compare("abcx", "abc"));
			Assert.False(WordComparer.Compare("ab", "abc"));
		}

		[Fact]
		public void TheIndexedComparerMatchesAsThePlainOne()
		{
			Assert.True(new WordComparer("abc").Compare("abc*"));
			Assert.True(new WordComparer("aaab").Compare("*aab"));
			// The % form also matches a character beyond ASCII.
			Assert.True(new WordComparer("x\u20ac").Compare("*%20ac"));
		}
	}
}
