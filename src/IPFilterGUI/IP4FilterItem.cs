/*
 * An IPv4 filter rule built from a FilterHeader, an IP4Address block and a protocol number with
 * its compare value. It is written and read in that order, either as a binary record or as three
 * text lines. The constructor's defaults set the header version that FromByteArray relies on.
 */
using System;
using System.IO;

namespace IPFilterGUI
{
	/// <summary>
	/// Summary description for IP4FilterItem.
	/// </summary>
	internal class IP4FilterItem : FilterHeaderClass
	{
		public IP4Address addr;
		public int prot;
        public FilterValue prot_equal;

		public override FilterHeaderClass Copy()
		{
			IP4FilterItem ret = new IP4FilterItem(this.head.version);
			// The header struct is copied by assignment. Only its name string needs a separate
			// copy, while the addresses are rebuilt through IP4Address.Copy.
			ret.head = this.head;
			ret.addr = this.addr.Copy();
			ret.prot = this.prot;
			ret.prot_equal = this.prot_equal;
			if (head.name != null)
				ret.head.name = String.Copy(head.name);
			return ret;
		}

		public override void ToByteArray(byte[] array, ref int pos)
		{
			head.ToByteArray(array, ref pos);
			addr.ToByteArray(array, ref pos);
			// The protocol is stored in one byte, so only the low 8 bits of prot are kept.
			array[pos++] = (byte)prot;
			array[pos++] = (byte)prot_equal;
		}
	
		public void FromByteArray(byte[] array, ref int pos)
		{
			head.FromByteArray(array, ref pos);
			addr.FromByteArray(array, ref pos);
			prot = array[pos++];
			prot_equal = (FilterValue)array[pos++];
		}

		public override void ConvertToString(TextWriter tw)
		{
			tw.WriteLine(head.ConvertToString());
			tw.WriteLine(addr.ConvertToString());
			tw.WriteLine(string.Format("{0},{1}", prot, (byte)this.prot_equal));
		}

		public void ConvertFromString(TextReader tr)
		{
			head.ConvertFromString(tr.ReadLine());
			addr.ConvertFromString(tr.ReadLine());
			// The third line must hold at least two fields: the protocol and its compare value.
			string val = tr.ReadLine();
			string[] ss = val.Split(new char[]{','});
			if (ss.Length < 2)
				throw new System.Exception("Invalid IP4 filter format: " + val);
			prot = int.Parse(ss[0]);
			prot_equal = (FilterValue)byte.Parse(ss[1]);
		}

		/// <summary>
		/// 63 bytes: 42 header + 19 addresses + 2 protocol bytes.
		/// </summary>
		public int Size=63;

		public IP4FilterItem(byte version)
		{
			this.head.SetDefVal(FilterType.IP4, version);
			this.addr.SetDefVal();
		}
	}
}
