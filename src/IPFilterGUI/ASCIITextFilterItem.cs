/*
 * Holds one content rule (header, addresses, source and destination ports with their compares, a
 * port mode, a protocol with its compare, and a text with its compare) and moves it between three
 * forms: a copy, a fixed-size byte record and three lines of text. ToByteArray and FromByteArray
 * walk the same field order and advance a shared position, so a field added to one must be added
 * to the other and to Size. ConvertToString writes three comment lines and then three data lines.
 * ConvertFromString reads back only the three data lines.
 */
using System;
using System.IO;

namespace IPFilterGUI
{
	/// <summary>
	/// Summary description for ASCIITextFilterItem.
	/// </summary>
	internal class ASCIITextFilterItem : FilterHeaderClass
	{
		public IP4Address addr;

		/// <summary>
		/// Written as a 16-bit value; the dialog keeps it from 0 to 65535, with 0 meaning any port.
		/// </summary>
		public int s_port;
		public FilterValue sp_equal;
		public int d_port;
		public FilterValue dp_equal;
		public FilterMode port_mode;
		/// <summary>
		/// Written as a single byte, so only values from 0 to 255 survive the record; the dialog
		/// keeps it in that range.
		/// </summary>
		public int prot;
		public FilterValue prot_equal;
		/// <summary>
		/// Null matches any content.
		/// </summary>
		public string ascii_string;
		public FilterValue ascii_equal;

		/// <summary>
		/// 327 bytes: 42 header + 19 addresses + 9 port and protocol bytes + 1 text compare + 256
		/// text bytes.
		/// </summary>
		public int Size=327;

		/// <summary>
		/// Builds the copy from the header's version, then assigns the whole header and takes addr
		/// through its own Copy; the name gets its own string.
		/// </summary>
		public override FilterHeaderClass Copy()
		{
			ASCIITextFilterItem ret = new ASCIITextFilterItem(this.head.version);
			ret.head = this.head;
			ret.addr = this.addr.Copy();
			ret.s_port = this.s_port;
			ret.sp_equal = this.sp_equal;
			ret.d_port = this.d_port;
			ret.dp_equal = this.dp_equal;
			ret.port_mode = this.port_mode;
			ret.prot = this.prot;
			ret.prot_equal = this.prot_equal;
			ret.ascii_string = this.ascii_string;
			ret.ascii_equal = this.ascii_equal;
			// String.Copy throws on null, so a null name stays as the header assignment left it.
			if (head.name != null)
				ret.head.name = String.Copy(head.name);
			return ret;
		}

		/// <summary>
		/// Writes the record at pos and leaves pos just past it, so the array needs Size free bytes
		/// from pos; after the 42 header and 19 address bytes come 2+1+2+1+1+1+1 port and protocol
		/// bytes and 1 text-compare byte, then the text field.
		/// </summary>
		public override void ToByteArray(byte[] array, ref int pos)
		{
			head.ToByteArray(array, ref pos);
			addr.ToByteArray(array, ref pos);
			MainForm.Int16ToArray(array, ref pos, this.s_port);
			array[pos++] = (byte)sp_equal;
			MainForm.Int16ToArray(array, ref pos, this.d_port);
			array[pos++] = (byte)dp_equal;
			array[pos++] = (byte)port_mode;
			array[pos++] = (byte)prot;
			array[pos++] = (byte)prot_equal;
			array[pos++] = (byte)ascii_equal;
			// The text is ANSI in a 256-byte field ended by a zero byte; null leaves it all zero.
			if (ascii_string != null)
			{
				byte[] b = System.Text.Encoding.Default.GetBytes(ascii_string);
				// The cap of 255 keeps room for the zero byte: a 300-byte text copies 255 bytes
				// and puts the zero at pos+255.
				int len = b.Length > 255 ? 255 : b.Length;
				Array.Copy(b, 0, array, pos, len);
				// Only the terminator is written, so the rest of the field keeps whatever the
				// array already held.
				array[pos+len] = 0;
			}
			else
				array[pos] = 0;
			// The full field is always skipped, whatever the text length, so every record keeps
			// the same size.
			pos += 256;
		}

		public void FromByteArray(byte[] array, ref int pos)
		{
			head.FromByteArray(array, ref pos);
			addr.FromByteArray(array, ref pos);
			this.s_port = MainForm.ArrayToInt16(array, ref pos);
			this.sp_equal = (FilterValue)array[pos++];
			this.d_port = MainForm.ArrayToInt16(array, ref pos);
			this.dp_equal = (FilterValue)array[pos++];
			this.port_mode = (FilterMode)array[pos++];
			this.prot = array[pos++];
			this.prot_equal = (FilterValue)array[pos++];
			this.ascii_equal = (FilterValue)array[pos++];
			int len=0;
			// Counts bytes up to the first zero but never past the field, so a field with no zero
			// gives a 256-byte text.
			for (int i=pos; i<pos+256 && array[i] != 0; i++,len++);
			// An empty field reads back as null, matching the null that ToByteArray writes as a
			// leading zero.
			ascii_string = len == 0 ? null : System.Text.Encoding.Default.GetString(array, pos, len);
			pos += 256;
		}

		public override void ConvertToString(TextWriter tw)
		{
			tw.WriteLine("; " + head.Comment());
			tw.WriteLine("; " + addr.Comment());
			tw.WriteLine("; source port,source port equal (0 - =,1 - <>, 2 - >=, 3 - <=),destination port,destination port equal,port_mode (0 - And, 1 - Or),protocol,protocol equal (0 - =, 1 - <>),text equal,text");
			tw.WriteLine(head.ConvertToString());
			tw.WriteLine(addr.ConvertToString());
			// A null text is written as an empty last field, and the text may contain commas
			// because it comes last.
			tw.WriteLine(string.Format(
				"{0},{1},{2},{3},{4},{5},{6},{7},{8}",
				this.s_port, (byte)this.sp_equal,
				this.d_port, (byte)this.dp_equal,
				(byte)this.port_mode,
				this.prot, (byte)this.prot_equal,
				(byte)this.ascii_equal,
				this.ascii_string != null ? this.ascii_string : string.Empty));
		}

		public void ConvertFromString(TextReader tr)
		{
			head.ConvertFromString(tr.ReadLine());
			addr.ConvertFromString(tr.ReadLine());
			string val = tr.ReadLine();
			// The limit of 9 keeps any commas inside the text in the last field.
			string[] ss = val.Split(new char[]{','}, 9);
			// Fewer than nine fields means the line was cut short; a number that does not parse
			// throws from the Parse calls below.
			if (ss.Length < 9)
				throw new System.Exception("Invalid content filter format: " + val);
			this.s_port = int.Parse(ss[0]);
			this.sp_equal = (FilterValue)byte.Parse(ss[1]);
			this.d_port = int.Parse(ss[2]);
			this.dp_equal = (FilterValue)byte.Parse(ss[3]);
			this.port_mode = (FilterMode)byte.Parse(ss[4]);
			this.prot = int.Parse(ss[5]);
			this.prot_equal = (FilterValue)byte.Parse(ss[6]);
			this.ascii_equal = (FilterValue)byte.Parse(ss[7]);
			// An empty last field becomes null again, as ConvertToString wrote it.
			this.ascii_string = ss[8].Length == 0 ? null : ss[8];
		}

		/// <summary>
		/// The header starts as a Content rule of the given version, and the addresses take their
		/// defaults.
		/// </summary>
		public ASCIITextFilterItem(byte version)
		{
			this.head.SetDefVal(FilterType.Content, version);
			this.addr.SetDefVal();
		}
	}
}
