using System;
using System.IO;

namespace IPFilterGUI
{
	/// <summary>
	/// Summary description for ICQUINFilterItem.
	/// </summary>
	internal class ICQUINFilterItem : FilterHeaderClass
	{
		public IP4Address addr;
		/// <summary>
		/// Null matches any UIN.
		/// </summary>
		public string uin;
		public FilterValue uin_equal;

		/// <summary>
		/// 78 bytes: 42 header + 19 addresses + 16 UIN bytes + 1 compare byte.
		/// </summary>
		public int Size=78;

		public override FilterHeaderClass Copy()
		{
			ICQUINFilterItem ret = new ICQUINFilterItem(this.head.version);
			ret.head = this.head;
			ret.addr = this.addr.Copy();
			ret.uin = this.uin;
			ret.uin_equal = this.uin_equal;
			if (head.name != null)
				ret.head.name = String.Copy(head.name);
			return ret;
		}

		public override void ToByteArray(byte[] array, ref int pos)
		{
			head.ToByteArray(array, ref pos);
			addr.ToByteArray(array, ref pos);
			// The UIN is ANSI text in a 16-byte field ended by a zero byte; null leaves it all zero.
			if (uin != null)
			{
				byte[] b = System.Text.Encoding.Default.GetBytes(uin);
				int len = b.Length > 15 ? 15 : b.Length;
				Array.Copy(b, 0, array, pos, len);
				array[pos+len] = 0;
			}
			else
				array[pos] = 0;
			pos += 16;
			array[pos++] = (byte)uin_equal;
		}

		public void FromByteArray(byte[] array, ref int pos)
		{
			head.FromByteArray(array, ref pos);
			addr.FromByteArray(array, ref pos);
			int len=0;
			for (int i=pos; i<pos+16 && array[i] != 0; i++,len++);
			uin = len == 0 ? null : System.Text.Encoding.Default.GetString(array, pos, len);
			pos += 16;
			uin_equal = (FilterValue)array[pos++];
		}

		public override void ConvertToString(TextWriter tw)
		{
			tw.WriteLine("; " + head.Comment());
			tw.WriteLine("; " + addr.Comment());
			tw.WriteLine("; UIN,UIN equal (0 - =, 1 - <>)");
			tw.WriteLine(head.ConvertToString());
			tw.WriteLine(addr.ConvertToString());
			tw.WriteLine(string.Format("{0},{1}", uin != null ? uin : string.Empty, (byte)this.uin_equal));
		}

		public void ConvertFromString(TextReader tr)
		{
			head.ConvertFromString(tr.ReadLine());
			addr.ConvertFromString(tr.ReadLine());
			string val = tr.ReadLine();
			string[] ss = val.Split(new char[]{','});
			if (ss.Length < 2)
				throw new System.Exception("Invalid ICQ UIN filter format: " + val);
			// An empty field reads back as null, matching how ConvertToString writes null.
			uin = ss[0].Length == 0 ? null : ss[0];
			uin_equal = (FilterValue)byte.Parse(ss[1]);
		}

		public ICQUINFilterItem(byte version)
		{
			this.head.SetDefVal(FilterType.ICQUIN, version);
			this.addr.SetDefVal();
		}
	}
}
