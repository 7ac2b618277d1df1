/*
 * Holds IPv4 source and destination address/mask pairs, each with its compare value, plus the mode
 * joining the two conditions. It converts them to and from a 19-byte binary block and a
 * seven-field text line, and builds a readable description. A null address or mask means none:
 * binary form writes four zero bytes, text writes an empty field, and reading either back gives
 * null. As a struct, plain assignment shares the IPAddress references, while Copy builds new ones.
 */
using System;
using System.Net;

namespace IPFilterGUI
{
	/// <summary>
	/// IP4 header.
	/// </summary>
	internal struct IP4Address
	{
		System.Net.IPAddress _s_addr;
		System.Net.IPAddress _s_mask;
		public FilterValue s_equal;
		System.Net.IPAddress _d_addr;
		System.Net.IPAddress _d_mask;
		public FilterValue d_equal;

		public FilterMode addr_mode;

		public IP4Address Copy()
		{
			IP4Address addr = new IP4Address();
			addr.SetDefVal();

			if (this._s_addr != null)
				addr._s_addr = new System.Net.IPAddress(this._s_addr.GetAddressBytes());
			if (this._s_mask != null)
				addr._s_mask = new System.Net.IPAddress(this._s_mask.GetAddressBytes());
			if (this._d_addr != null)
				addr._d_addr = new System.Net.IPAddress(this._d_addr.GetAddressBytes());
			if (this._d_mask != null)
				addr._d_mask = new System.Net.IPAddress(this._d_mask.GetAddressBytes());
			
			addr.s_equal = this.s_equal;
			addr.d_equal = this.d_equal;
			addr.addr_mode = this.addr_mode;

			return addr;
		}

		public string s_addr 
		{
			get 
			{
				if (_s_addr == null) return null;
				return _s_addr.ToString();
			}
		}

		public string s_mask 
		{ 
			get 
			{
				if (_s_mask == null) return null;
				return _s_mask.ToString();
			}
		}

		public string d_addr 
		{
			get 
			{
				if (_d_addr == null) return null;
				return _d_addr.ToString();
			}
		}
		public string d_mask 
		{
			get 
			{
				if (_d_mask == null) return null;
				return _d_mask.ToString();
			}
		}

		public void SetSource(string s_addr, string s_mask)
		{
			// Clearing the source also resets s_equal and addr_mode. Because addr_mode joins
			// source and destination, this changes the destination condition's combination too.
			if (s_addr == null ||  s_addr.Length == 0)
			{
				_s_addr = null;
				_s_mask = null;
				this.s_equal = FilterValue.Equal;
				this.addr_mode = FilterMode.And;
				return;
			}
			// A mask is required whenever an address is given. IPAddress.Parse throws on text it
			// cannot read, leaving the earlier values in place.
			if (s_mask == null ||  s_mask.Length == 0)
				throw new System.Exception("Invalid source address mask");
			_s_addr = System.Net.IPAddress.Parse(s_addr);
			_s_mask = System.Net.IPAddress.Parse(s_mask);
		}

		public void SetDestination(string d_addr, string d_mask)
		{
			if (d_addr == null || d_addr.Length == 0)
			{
				_d_addr = null;
				_d_mask = null;
				this.d_equal = FilterValue.Equal;
				this.addr_mode = FilterMode.And;
				return;
			}
			if (d_mask == null || d_mask.Length == 0)
				throw new System.Exception("Invalid destination address mask");
			_d_addr = System.Net.IPAddress.Parse(d_addr);
			_d_mask = System.Net.IPAddress.Parse(d_mask);
		}

		private void SetAddr(System.Net.IPAddress addr, byte[] array, ref int pos)
		{
			if (addr != null)
			{
				// Only the first four bytes are written, which make up the whole address for IPv4.
				byte[] ad = addr.GetAddressBytes();
				array[pos++] = ad[0];
				array[pos++] = ad[1];
				array[pos++] = ad[2];
				array[pos++] = ad[3];
			}
			else
			{
				array[pos++] = 0;
				array[pos++] = 0;
				array[pos++] = 0;
				array[pos++] = 0;
			}

		}

		private System.Net.IPAddress GetAddr(byte[] array, ref int pos)
		{
			byte a,b,c,d;
			a = array[pos++];
			b = array[pos++];
			c = array[pos++];
			d = array[pos++];
			if (a+b+c+d == 0)
				return null;
			else
				return System.Net.IPAddress.Parse(string.Format("{0}.{1}.{2}.{3}", a, b, c, d));
		}

		/// <summary>
		/// 19 bytes: two 4-byte address/mask pairs, each followed by one compare byte, then one
		/// mode byte.
		/// </summary>
		public void ToByteArray(byte[] array, ref int pos)
		{
			SetAddr(_s_addr, array, ref pos);
			SetAddr(_s_mask, array, ref pos);
			array[pos++] = (byte)s_equal;
			SetAddr(_d_addr, array, ref pos);
			SetAddr(_d_mask, array, ref pos);
			array[pos++] = (byte)d_equal;
			array[pos++] = (byte)addr_mode;
		}

		public string ConvertToString()
		{
			return String.Format(
				"{0},{1},{2},{3},{4},{5},{6}", 
				_s_addr != null ? _s_addr.ToString() : string.Empty,
				_s_mask != null ? _s_mask.ToString() : string.Empty,
				(byte)s_equal,
				_d_addr != null ? _d_addr.ToString() : string.Empty,
				_d_mask != null ? _d_mask.ToString() : string.Empty,
				(byte)d_equal,
				(byte)addr_mode);
		}

		public string Comment()
		{
			return "source address,source mask,source address equal (0 - =, 1 - <>),destination address,destination mask,destination address equal,address mode (0 - And, 1 - Or)";
		}

		public void FromByteArray(byte[] array, ref int pos)
		{
			this._s_addr = GetAddr(array, ref pos);
			this._s_mask = GetAddr(array, ref pos);
			this.s_equal = (FilterValue)array[pos++];
			this._d_addr = GetAddr(array, ref pos);
			this._d_mask = GetAddr(array, ref pos);
			this.d_equal = (FilterValue)array[pos++];
			this.addr_mode = (FilterMode)array[pos++];
		}

		public void ConvertFromString(string val)
		{
			// The split has no limit: fields past the seventh are ignored, and fewer than seven
			// throw.
			string[] ss = val.Split(new char[]{','});
			if (ss.Length < 7)
				throw new System.Exception("Invalid IP addresses format: " + val);
			_s_addr = ss[0].Length == 0 ? null : System.Net.IPAddress.Parse(ss[0]);
			_s_mask = ss[1].Length == 0 ? null : System.Net.IPAddress.Parse(ss[1]);
			s_equal = (FilterValue)byte.Parse(ss[2]);
			_d_addr = ss[3].Length == 0 ? null : System.Net.IPAddress.Parse(ss[3]);
			_d_mask = ss[4].Length == 0 ? null : System.Net.IPAddress.Parse(ss[4]);
			d_equal = (FilterValue)byte.Parse(ss[5]);
			addr_mode = (FilterMode)byte.Parse(ss[6]);
		}
		
		public string GetDescription()
		{
			// Any value other than Equal is shown as "<>".
			string desc = "Source address" + (s_equal == FilterValue.Equal ? " = " : " <> ") + 
				(this._s_addr == null ? "Any" : this._s_addr.ToString()) +
				(this._s_mask != null ? " (Mask " + this._s_mask.ToString() + ")" : "") +
				(this.addr_mode == FilterMode.And ? " AND " : " OR ");
			desc += "Destination address" + (d_equal == FilterValue.Equal ? " = " : " <> ") + 
				(this._d_addr == null ? "Any" : this._d_addr.ToString()) + 
				(this._d_mask != null ? " (Mask " + this._d_mask.ToString() + ")" : "");
			return desc;
		}

		public void SetDefVal()
		{
			this._s_addr = null;
			this._s_mask = null;
			s_equal = FilterValue.Equal;
			this._d_addr = null;
			this._d_mask = null;
			d_equal = FilterValue.Equal;
			addr_mode = FilterMode.And;
		}
	}
}
