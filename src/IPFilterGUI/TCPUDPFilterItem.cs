/*
 * A TCP/UDP filter rule made of a header, an address block, source and destination ports with
 * compare values, a port mode, four two-bit TCP flag conditions and a speed value. When speed is
 * positive, the binary record is written under the Speed type with a 4-byte speed and 20 skipped
 * bytes after it. Reading a Speed record turns it back into TCP with the speed filled in. Text
 * output has three ';' comment lines followed by three data lines, and ConvertFromString reads
 * only the three data lines.
 */
using System;
using System.IO;

namespace IPFilterGUI
{
	/// <summary>
	/// Summary description for TCPUDPFilterItem.
	/// </summary>
	internal class TCPUDPFilterItem : FilterHeaderClass
	{
		public IP4Address addr;

		public int s_port;
        public FilterValue sp_equal;
		public int d_port;
        public FilterValue dp_equal;
		public FilterMode port_mode;
		public FilterFlag tcp_con_init;
		public FilterFlag tcp_fin_flag;
		public FilterFlag tcp_rst_flag;
		public FilterFlag tcp_psh_flag;

		public int speed;

		/// <summary>
		/// 42 header bytes + 19 address bytes + 2+1 source port + 2+1 destination port + 1 mode + 1
		/// flags = 69. A nonzero speed adds 4 + 20 = 24, giving 93.
		/// </summary>
		public int Size
		{
			get{
				if (speed == 0)
				{
					return 69;
				}
				else 
				{
					return 93;
				}
			}
		}

		public override FilterHeaderClass Copy()
		{
			TCPUDPFilterItem ret = new TCPUDPFilterItem(this.head.type, this.head.version);
			ret.head = this.head;
			ret.addr = this.addr.Copy();
			ret.s_port = this.s_port;
			ret.sp_equal = this.sp_equal;
			ret.d_port = this.d_port;
			ret.dp_equal = this.dp_equal;
			ret.port_mode = this.port_mode;
			ret.tcp_con_init = this.tcp_con_init;
			ret.speed = this.speed;
			ret.tcp_fin_flag = this.tcp_fin_flag;
			ret.tcp_rst_flag = this.tcp_rst_flag;
			ret.tcp_psh_flag = this.tcp_psh_flag;
			if (head.name != null)
				ret.head.name = String.Copy(head.name);
			return ret;
		}

		public override void ToByteArray(byte[] array, ref int pos)
		{
			// The type is switched to Speed only while the header is written. Afterwards it is set
			// to TCP rather than back to its earlier value.
			if (this.speed > 0) head.type = FilterType.Speed;
			head.ToByteArray(array, ref pos);
			if (this.speed > 0) head.type = FilterType.TCP;
			addr.ToByteArray(array, ref pos);
			MainForm.Int16ToArray(array, ref pos, this.s_port);
			array[pos++] = (byte)sp_equal;
			MainForm.Int16ToArray(array, ref pos, this.d_port);
			array[pos++] = (byte)dp_equal;
			array[pos++] = (byte)port_mode;
			// The flags are packed two bits each: connection initiation in bits 0-1, FIN in 2-3,
			// RST in 4-5 and PSH in 6-7. For example, values 2 and 1 for the first two give 2 | 4
			// = 6.
			array[pos++] = (byte)((byte)tcp_con_init | ((byte)tcp_fin_flag << 2) 
				| ((byte)tcp_rst_flag << 4) 
				| ((byte)tcp_psh_flag << 6));

			if (this.speed > 0)
			{
				MainForm.Int32ToArray(array, ref pos, this.speed);
				// These 20 bytes are skipped, not written.
				pos += 20;
			}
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
			byte t = array[pos++];
			tcp_con_init = (FilterFlag)(t & 3);
			tcp_fin_flag = (FilterFlag)((t >> 2) & 3);
			tcp_rst_flag = (FilterFlag)((t >> 4) & 3);
			tcp_psh_flag = (FilterFlag)((t >> 6) & 3);
			// Only a Speed record carries the speed field. Other records leave speed at its
			// current value.
			if (head.type == FilterType.Speed)
			{
				head.type = FilterType.TCP;
				speed = MainForm.ArrayToInt32(array, ref pos);
				pos += 20;
			}
		}

		public override void ConvertToString(TextWriter tw)
		{
			tw.WriteLine("; " + head.Comment());
			tw.WriteLine("; " + addr.Comment());
			tw.WriteLine("; source port,source port equal (0 - =,1 - <>, 2 - >=, 3 - <=),destination port,destination port equal,port_mode (0 - And, 1 - Or),TCP connection initiation (0 - Any, 1 - False, 2 - True),TCP speed limit,FIN flag (0 - Any, 1 - False, 2 - True),RST flag,PSH flag");
			tw.WriteLine(head.ConvertToString());
			tw.WriteLine(addr.ConvertToString());
			tw.WriteLine(string.Format(
				"{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}", 
				this.s_port, (byte)this.sp_equal, 
				this.d_port, (byte)this.dp_equal,
				(byte)this.port_mode, (byte)this.tcp_con_init,
                this.speed, (byte)this.tcp_fin_flag, 
				(byte)this.tcp_rst_flag, (byte)this.tcp_psh_flag));
		}

		public void ConvertFromString(TextReader tr)
		{
			head.ConvertFromString(tr.ReadLine());
			addr.ConvertFromString(tr.ReadLine());
			string val = tr.ReadLine();
			string[] ss = val.Split(new char[]{','});
			if (ss.Length < 7)
				throw new System.Exception("Invalid TCP/UDP filter format: " + val);
			this.s_port = int.Parse(ss[0]);
			this.sp_equal = (FilterValue)byte.Parse(ss[1]);
			this.d_port = int.Parse(ss[2]);
			this.dp_equal = (FilterValue)byte.Parse(ss[3]);
			this.port_mode = (FilterMode)byte.Parse(ss[4]);
			this.tcp_con_init = (FilterFlag)byte.Parse(ss[5]);
			this.speed = int.Parse(ss[6]);
			// Lines with fewer than ten fields leave the three flag conditions unchanged.
			if (ss.Length >= 10)
			{
				this.tcp_fin_flag = (FilterFlag)byte.Parse(ss[7]);
				this.tcp_rst_flag = (FilterFlag)byte.Parse(ss[8]);
				this.tcp_psh_flag = (FilterFlag)byte.Parse(ss[9]);
			}
		}

		/// <summary>
		/// Sets defaults so the header version needed by FromByteArray is in place.
		/// </summary>
		public TCPUDPFilterItem(FilterType ft, byte version)
		{
			this.head.SetDefVal(ft, version);
			this.addr.SetDefVal();
		}
	}
}
