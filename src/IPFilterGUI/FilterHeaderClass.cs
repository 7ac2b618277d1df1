/*
 * Base for filter items that share a FilterHeader and can write themselves to a binary array at an
 * advancing position or to text, and make independent copies.
 */
using System.IO;

namespace IPFilterGUI
{
	/// <summary>
	/// Summary description for FilterHeaderClass.
	/// </summary>
	internal abstract class FilterHeaderClass
	{
		public FilterHeader head;

		public abstract void ToByteArray(byte[] array, ref int pos);

		public abstract void ConvertToString(System.IO.TextWriter tw);

		public abstract FilterHeaderClass Copy();

	}
}
