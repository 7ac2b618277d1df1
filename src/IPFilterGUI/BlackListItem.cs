/*
 * Serializes a blacklist entry (address, mask and optional name) to and from a 40-byte record:
 * four address bytes, four mask bytes, then a 32-byte zero-terminated name field. Both directions
 * move the caller's shared position forward by exactly 40.
 */
using System;
using System.Net;
using System.Text;

namespace IPFilterGUI
{
	/// <summary>
	/// Summary description for BlackListItem.
	/// </summary>
	internal class BlackListItem
	{
		public static int Size=40;

		public IPAddress addr;
		public IPAddress mask;
		public string name;

		public void ToByteArray(byte[] array, ref int pos)
		{
			SetAddr(addr, array, ref pos);
			SetAddr(mask, array, ref pos);
			if (name != null)
			{
				// The name is cut to at most 31 characters so its terminating zero still fits
				// inside the 32-byte field.
				int len = name.Length > 31 ? 31 : name.Length;
				System.Text.Encoding.Default.GetBytes(name, 0, len, array, pos);
				array[pos+len] = 0;
			}
			else
			{
				array[pos] = 0;
			}
			// The full 32-byte field is skipped whatever the name's length, so the next record
			// starts at a fixed offset.
			pos+=32;
		}

		public void FromByteArray(byte[] array, ref int pos)
		{
			addr = GetAddr(array, ref pos);
			mask = GetAddr(array, ref pos);

			if (array[pos] != 0)
			{
				int len=0;
				for (int i=pos; i<pos+32 && array[i] != 0; i++,len++);
				name = Encoding.Default.GetString(array, pos, len);
			}
			else name = null;
			pos+=32;
		}

		private void SetAddr(IPAddress addr, byte[] array, ref int pos)
		{
			if (addr != null)
			{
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

		private IPAddress GetAddr(byte[] array, ref int pos)
		{
			byte a,b,c,d;
			a = array[pos++];
			b = array[pos++];
			c = array[pos++];
			d = array[pos++];
			if (a+b+c+d == 0)
				return null;
			else
				return IPAddress.Parse(String.Format("{0}.{1}.{2}.{3}", a,b,c,d));
		}

		public BlackListItem(string name, IPAddress addr, IPAddress mask)
		{
			this.name=name;
			this.addr=addr;
			this.mask=mask;
		}

	}
}
