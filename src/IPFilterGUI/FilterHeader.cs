/*
 * Holds the common header of a filter rule and converts it between a binary record and a
 * comma-separated text line. ToByteArray writes one 42-byte layout with a name offset, two jump
 * ids and 20 skipped bytes. FromByteArray picks its layout from version: 1 reads a 32-byte inline
 * name, 2 reads the offset layout, and any other value reads only the trailing fields. Because of
 * this, version must be set, for example through SetDefVal, before reading. The text form has
 * eight fields, and the name is last.
 */
using System;

namespace IPFilterGUI
{
	/// <summary>
	/// Summary description for FilterHeader.
	/// </summary>
	internal struct FilterHeader
	{
		public byte version;
		public string name;
		public uint name_pos;
		public FilterType type;
		public bool active;

		public FilterAction equal_action;
		public FilterAction notequal_action;
		public int equal_jump_id;
		public int notequal_jump_id;
		public bool log;
		public FilterDirection direction;
		public uint index;
		public bool mirrored;

		public void ToByteArray(byte[] array, ref int pos)
		{
			array[pos++] = (byte)type;
			// Bit 0 holds active and bit 1 holds mirrored, so a header that is both active and
			// mirrored stores 3.
			array[pos++] = (byte)((active ? 1:0) | (mirrored ? 2 : 0));
			MainForm.UInt32ToArray(array, ref pos, this.name_pos);
			// A name_pos of 0 means no name. Otherwise the name is written as UTF-16 at that
			// absolute offset with two zero bytes after it, and pos is not moved by it.
			if (this.name_pos > 0)
			{
				System.Text.Encoding.Unicode.GetBytes(name, 0, name.Length, array, (int)this.name_pos);
				array[this.name_pos + name.Length * 2] = 0;
				array[this.name_pos + name.Length * 2 + 1] = 0;
			}
			MainForm.Int32ToArray(array, ref pos, this.equal_jump_id);
			MainForm.Int32ToArray(array, ref pos, this.notequal_jump_id);
			// These 20 bytes are skipped, not written, so they keep whatever the array already
			// held.
			pos += 20;
			array[pos++] = (byte)equal_action;
			array[pos++] = (byte)notequal_action;
			array[pos++] = (byte)(log ? 1 : 0);
			array[pos++] = (byte)direction;
			MainForm.UInt32ToArray(array, ref pos, index);
		}

		public string ConvertToString()
		{
			// Jump actions carry their target as "action=id", while other actions are written as
			// the bare action byte.
			return String.Format(
				"{0},{1},{2},{3},{4},{5},{6},{7}", 
				(byte)type,
				(byte)(active ? 1 : 0) | (mirrored ? 2 : 0),
				log ? "1":"0",
				equal_action != FilterAction.Jump ? ((byte)equal_action).ToString():((byte)equal_action).ToString() + "=" + equal_jump_id.ToString(),
				notequal_action != FilterAction.Jump ? ((byte)notequal_action).ToString():((byte)notequal_action).ToString() + "=" + notequal_jump_id.ToString(),
				(byte)direction,
				index,
				this.name != null ? this.name : string.Empty);
		}

		public string Comment()
		{
			return "type,active & mirrored,log,equal action (0 - Drop, 1 - Pass, 2 - Next, 3=# - Jump),notequal action,direction (0 - In, 1 - Out, 2 - In/Out),index,name";
		}

		public void ConvertFromString(string val)
		{
			// Splitting into at most 8 parts keeps any commas in the name inside the last field.
			string[] ss = val.Split(new char[]{','}, 8);
			if (ss.Length < 8)
				throw new Exception("Invalid header format: "+val);
			type = (FilterType)byte.Parse(ss[0]);
			byte t = byte.Parse(ss[1]);
			active = (t & 1) != 0;
			mirrored = (t & 2) != 0;
			// Only the first character is checked; any value other than '1' means no logging.
			log = ss[2][0] == '1';
			// A jump written without "=id" is rejected. An "=id" on a non-jump action is accepted,
			// and its id is reset to 0.
			int p = ss[3].IndexOf('=');
			if (p < 0)
			{
				equal_action = (FilterAction)byte.Parse(ss[3]);
				if (equal_action == FilterAction.Jump)
					throw new Exception("Invalid header format: "+val);
			}
			else 
			{
				equal_action = (FilterAction)byte.Parse(ss[3].Substring(0, p));
				if (equal_action == FilterAction.Jump)
					equal_jump_id = (int)uint.Parse(ss[3].Substring(p+1));
				else
					equal_jump_id = 0;
			}
			if ((p = ss[4].IndexOf('=')) < 0) 
			{
				notequal_action = (FilterAction)byte.Parse(ss[4]);
				if (notequal_action == FilterAction.Jump)
					throw new Exception("Invalid header format: "+val);
			}
			else
			{
				notequal_action = (FilterAction)byte.Parse(ss[4].Substring(0, p));
				if (notequal_action == FilterAction.Jump)
					notequal_jump_id = (int)uint.Parse(ss[4].Substring(p+1));
				else 
					notequal_jump_id = 0;
			}

			direction = (FilterDirection)byte.Parse(ss[5]);
			index = uint.Parse(ss[6]);
			// An empty field becomes null, the reverse of ConvertToString writing null as empty.
			name = ss[7].Length == 0 ? null : ss[7];
		}

		public void FromByteArray(byte[] array, ref int pos)
		{
			type = (FilterType)array[pos++];
			byte t = array[pos++];
			active = (t & 1) != 0;
			mirrored = (t & 2) != 0;
			if (version == 1)
			{
				if (array[pos] != 0)
				{
					int len=0;
					for (int i=pos; i<pos+32 && array[i] != 0; i++,len++);
					name = System.Text.Encoding.Default.GetString(array, pos, len);
				}
				else name = null;
				pos += 32;
			}
			else if (version == 2)
			{
				this.name_pos = MainForm.ArrayToUInt32(array, ref pos);
				if (this.name_pos > 0)
				{
					int len=0;
					uint i;
					// The scan advances in steps of two until it finds a zero pair, with len
					// counting bytes. For example, "ab" is stored as 61 00 62 00 00 00, giving len
					// 4.
					for (i=this.name_pos; array[i] != 0 || array[i+1]!=0; i+=2,len+=2);
					name = System.Text.Encoding.Unicode.GetString(array, (int)this.name_pos, len);
				}
				this.equal_jump_id = MainForm.ArrayToInt32(array, ref pos);
				this.notequal_jump_id = MainForm.ArrayToInt32(array, ref pos);
				// Version 2 then continues with the same trailing fields as version 1.
				pos += 20; //padding
			}
			
			equal_action = (FilterAction)array[pos++];
			notequal_action = (FilterAction)array[pos++];
			log = array[pos++] > 0;
			direction = (FilterDirection)array[pos++];
			index = MainForm.ArrayToUInt32(array, ref pos);
		}

		public void SetDefVal(FilterType type, byte version)
		{
			name = null;
			this.type = type;
			active = true;
			equal_action = FilterAction.Drop;
			notequal_action = FilterAction.Next;
			log = false;
			direction = FilterDirection.InAndOut;
			index = uint.MaxValue;
			equal_jump_id = 0;
			notequal_jump_id = 0;
			name_pos = 0;
			mirrored = false;
 			this.version = version;
		}
	}
}
