/*
 * Holds one ICMP rule: the shared header and addresses, plus type, code, their comparisons and the
 * type/code mode. The rule can be deep-copied, written to and read from a fixed 72-byte record, or
 * written to and read from text lines. ToByteArray and FromByteArray walk the same fields in the
 * same order with a shared cursor, as do ConvertToString and ConvertFromString, so a field change
 * must be made in both methods of each pair.
 */
using System;
using System.IO;

namespace IPFilterGUI
{
	/// <summary>
	/// Summary description for ICMPFilterItem.
	/// </summary>
	internal class ICMPFilterItem : FilterHeaderClass
	{
		public IP4Address addr;
		/// <summary>
		/// -1 matches any type; code likewise.
		/// </summary>
		public int type;
		public FilterValue type_equal;
		public int code;
		public FilterValue code_equal;
		public FilterMode type_and_code_mode;

		/// <summary>
		/// 72 bytes: 42 header + 19 addresses + 4 type + 1 + 4 code + 1 + 1 mode.
		/// </summary>
		public int Size=72;

		public override FilterHeaderClass Copy()
		{
			ICMPFilterItem ret = new ICMPFilterItem(this.head.version);
			ret.head = this.head;
			ret.addr = this.addr.Copy();
			ret.type = this.type;
			ret.type_equal = this.type_equal;
			ret.code = this.code;
			ret.code_equal = this.code_equal;
			ret.type_and_code_mode = this.type_and_code_mode;
			if (head.name != null)
				ret.head.name = String.Copy(head.name);
			return ret;
		}

		public override void ToByteArray(byte[] array, ref int pos)
		{
			head.ToByteArray(array, ref pos);
			addr.ToByteArray(array, ref pos);
			// Type and code are written as full 4-byte integers, not bytes, so the any value -1
			// survives the round trip.
			MainForm.Int32ToArray(array, ref pos, this.type);
			array[pos++] = (byte)type_equal;
			MainForm.Int32ToArray(array, ref pos, this.code);
			array[pos++] = (byte)code_equal;
			array[pos++] = (byte)type_and_code_mode;
		}

		public void FromByteArray(byte[] array, ref int pos)
		{
			head.FromByteArray(array, ref pos);
			addr.FromByteArray(array, ref pos);
			this.type = MainForm.ArrayToInt32(array, ref pos);
			this.type_equal = (FilterValue)array[pos++];
			this.code = MainForm.ArrayToInt32(array, ref pos);
			this.code_equal = (FilterValue)array[pos++];
			this.type_and_code_mode = (FilterMode)array[pos++];
		}

		public override void ConvertToString(TextWriter tw)
		{
			tw.WriteLine("; " + head.Comment());
			tw.WriteLine("; " + addr.Comment());
			tw.WriteLine("; type (-1 - Any),type equal (0 - =, 1 - <>),code (-1 - Any),code equal,type and code mode (0 - And, 1 - Or)");
			tw.WriteLine(head.ConvertToString());
			tw.WriteLine(addr.ConvertToString());
			tw.WriteLine(string.Format("{0},{1},{2},{3},{4}",
				this.type, (byte)this.type_equal,
				this.code, (byte)this.code_equal,
				(byte)this.type_and_code_mode));
		}

		public void ConvertFromString(TextReader tr)
		{
			head.ConvertFromString(tr.ReadLine());
			addr.ConvertFromString(tr.ReadLine());
			string val = tr.ReadLine();
			// A value line with fewer than five fields throws, and extra fields are ignored; a
			// non-numeric or out-of-range field makes int.Parse or byte.Parse throw.
			string[] ss = val.Split(new char[]{','});
			if (ss.Length < 5)
				throw new System.Exception("Invalid ICMP filter format: " + val);
			this.type = int.Parse(ss[0]);
			this.type_equal = (FilterValue)byte.Parse(ss[1]);
			this.code = int.Parse(ss[2]);
			this.code_equal = (FilterValue)byte.Parse(ss[3]);
			this.type_and_code_mode = (FilterMode)byte.Parse(ss[4]);
		}

		public ICMPFilterItem(byte version)
		{
			this.head.SetDefVal(FilterType.ICMP, version);
			this.addr.SetDefVal();
			// A new rule matches any type and code until edited; the comparison and mode fields
			// keep their zero values.
			this.type = -1;
			this.code = -1;
		}
	}
}
