/*
 * Reads the system's IPv4 TCP and UDP tables through native calls to find the row matching a given
 * endpoint pair, and keeps ListView column widths proportional as the control is resized. The two
 * classes do not use each other. ListViewSaver records each column's share of the width when it is
 * built or when a column width changes. On a width change it starts a one-millisecond timer, and
 * the timer's tick rescales the columns from those shares. Fixed columns keep their width, and the
 * empty space to the right is preserved.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace IPFilterGUI
{
    /// <summary>
    /// Each lookup allocates a fresh native table, scans it for the first matching row and frees it
    /// before returning. A result of -1 means there was no table, no match or an exception.
    /// </summary>
    class ApplicationInfoByAddress
    {
        [DllImport("iphlpapi.dll", CharSet = CharSet.Unicode)]
        static extern Int32 AllocateAndGetTcpExTableFromStack(ref IntPtr table, bool Order, IntPtr hAllocHeap, UInt32 AllocFlags, UInt32 ProtocolVersion);

        [DllImport("iphlpapi.dll", CharSet = CharSet.Unicode)]
        static extern Int32 AllocateAndGetUdpExTableFromStack(ref IntPtr table, bool Order, IntPtr hAllocHeap, UInt32 AllocFlags, UInt32 ProtocolVersion);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr GetProcessHeap();

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool HeapFree(IntPtr hHeap, UInt32 dwFlags, IntPtr lpMem);

        /// <summary>
        /// Returns the sixth field of the first TCP row whose endpoints equal the given pair in
        /// either direction, so LA may be the row's local or remote side. Ports are compared in
        /// host order.
        /// </summary>
        public long GetApplicationInfoTCP(IPAddress LA, UInt32 LP, IPAddress RA, UInt32 RP)
        {
            IntPtr tcpTablePtr = IntPtr.Zero;

            try
            {

                // Passing false leaves the rows unsorted. The 2 is AF_INET, and the 24-byte IPv4
                // row walk below depends on it. A non-zero result skips the scan and ends with -1.
                if (AllocateAndGetTcpExTableFromStack(ref tcpTablePtr, false, GetProcessHeap(), 0, 2) == 0)
                {
                    UInt32 ip;

                    long cur_ptr = (long)tcpTablePtr;

                    // The table begins with a 4-byte row count, and the rows follow directly after
                    // it.
                    int num_entries = Marshal.ReadInt32(tcpTablePtr);

                    cur_ptr += 4;

                    for (int i = 0; i < num_entries; i++)
                    {
                        // The row layout is six 4-byte fields in this order; the first, the state,
                        // is skipped.
                        cur_ptr += 4;

                        ip = (UInt32)Marshal.ReadInt32((IntPtr)cur_ptr);
                        IPAddress LA_t = new IPAddress(ip);
                        cur_ptr += 4;

                        // Ports are stored in network byte order in the low 16 bits; cast to Int16
                        // before swapping so the 2-byte overload is used, e.g. 0x5000 becomes 80,
                        // and back through UInt16 so ports from 32768 up stay positive.
                        UInt32 LP_t = (UInt16)IPAddress.NetworkToHostOrder((Int16)Marshal.ReadInt32((IntPtr)cur_ptr));
                        cur_ptr += 4;

                        ip = (UInt32)Marshal.ReadInt32((IntPtr)cur_ptr);
                        IPAddress RA_t = new IPAddress(ip);
                        cur_ptr += 4;

                        UInt32 RP_t = (UInt16)IPAddress.NetworkToHostOrder((Int16)Marshal.ReadInt32((IntPtr)cur_ptr));
                        cur_ptr += 4;

                        // This sixth field is what the method returns for a match.
                        UInt32 status = (UInt32)Marshal.ReadInt32((IntPtr)cur_ptr);
                        cur_ptr += 4;

                        // The second branch matches the same connection seen from the other end,
                        // with local and remote swapped.
                        if (LA_t.Equals(LA) && RA_t.Equals(RA) && LP_t == LP && RP_t == RP)
                        {
                            return status;
                        }
                        else if (LA_t.Equals(RA) && RA_t.Equals(LA) && LP_t == RP && RP_t == LP)
                        {
                            return status;
                        }
                    }
                }

            }
            catch
            {
                // The return value is chosen here, but the finally block still runs and frees the
                // table.
                return -1;
            }
            finally
            {
                if (tcpTablePtr != IntPtr.Zero)
                {
                    // The table is freed to the process heap it came from when the call leaves a
                    // non-zero pointer, including after a failed lookup or an exception.
                    HeapFree(GetProcessHeap(), 0, tcpTablePtr);
                }
            }

            return -1;
        }

        /// <summary>
        /// UDP rows have only three 4-byte fields: local address, local port and the returned
        /// value. Since a row has no remote side, a row matches if it equals either given endpoint.
        /// </summary>
        public long GetApplicationInfoUDP(IPAddress LA, UInt32 LP, IPAddress RA, UInt32 RP)
        {
            IntPtr udpTablePtr = IntPtr.Zero;

            try
            {

                // On failure nothing is scanned and the method returns -1. A non-zero pointer is
                // still freed in finally.
                if (AllocateAndGetUdpExTableFromStack(ref udpTablePtr, false, GetProcessHeap(), 0, 2) == 0)
                {
                    UInt32 ip;

                    long cur_ptr = (long)udpTablePtr;

                    int num_entries = Marshal.ReadInt32(udpTablePtr);

                    cur_ptr += 4;

                    for (int i = 0; i < num_entries; i++)
                    {
                        ip = (UInt32)Marshal.ReadInt32((IntPtr)cur_ptr);
                        IPAddress LA_t = new IPAddress(ip);
                        cur_ptr += 4;

                        UInt32 LP_t = (UInt16)IPAddress.NetworkToHostOrder((Int16)Marshal.ReadInt32((IntPtr)cur_ptr));
                        cur_ptr += 4;

                        UInt32 status = (UInt32)Marshal.ReadInt32((IntPtr)cur_ptr);
                        cur_ptr += 4;

                        if (LA_t.Equals(LA) && LP_t == LP)
                        {
                            return status;
                        }
                        else if (LA_t.Equals(RA) && LP_t == RP)
                        {
                            return status;
                        }
                    }
                }
            }
            catch
            {
                return -1;
            }
            finally
            {
                if (udpTablePtr != IntPtr.Zero)
                {
                    HeapFree(GetProcessHeap(), 0, udpTablePtr);
                }
            }

            return -1;
        }

    }

    /// <summary>
    /// Attach one instance per ListView. It hooks the control's events itself, and nothing else
    /// needs to be called.
    /// </summary>
    class ListViewSaver
    {
        ListView listview;

        /// <summary>
        /// Holds each column's fraction of the scalable width. A value of 0 marks a fixed column,
        /// which CalculateColumns leaves alone.
        /// </summary>
        float[] coef_list;

        /// <summary>
        /// Client width not covered by columns at the last Calculate. It is kept constant across
        /// resizes.
        /// </summary>
        int empty_size;

        int fixed_width;

        /// <summary>
        /// Latest client width seen by ListView_Resize. It is the target total for the next
        /// CalculateColumns.
        /// </summary>
        int old_width;

        /// <summary>
        /// Top of the first item row, measured at start-up. A client height at or below it means no
        /// row is visible.
        /// </summary>
        int min_height;

        /// <summary>
        /// Set while CalculateColumns assigns widths, so the ColumnWidthChanged events it raises do
        /// not recompute the fractions.
        /// </summary>
        bool block_calculate;

        /// <summary>
        /// True from ColumnWidthChanging until ColumnWidthChanged, so a tick during a user's drag
        /// does not overwrite the column.
        /// </summary>
        bool block_resize;

        /// <summary>
        /// Set when a pass was skipped for height, so the next resize runs even if the width is
        /// unchanged.
        /// </summary>
        bool block_by_height;

        int[] fixed_columns;

        /// <summary>
        /// Collapses a burst of resize events into one recalculation on the next tick.
        /// </summary>
        Timer tmr = new Timer();

        void CalculateColumns()
        {
            try
            {
                if (block_resize)
                {
                    return;
                }

                if (listview.Columns.Count == 0)
                {
                    return;
                }

                if (min_height >= listview.ClientSize.Height)
                {
                    block_by_height = true;
                    return;
                }

                block_calculate = true;
                listview.BeginUpdate();

                // For example, old_width 500, empty_size 4 and fixed_width 96 leave 400 to share
                // among the scaled columns.
                float width = old_width - empty_size - fixed_width;

                int temp_width = 0;

                int last_column = -1;

                for (int i = 0; i < listview.Columns.Count; i++)
                {
                    if (coef_list[i] != 0)
                    {
                        listview.Columns[i].Width = (int)(width * coef_list[i] + 0.5f);
                        last_column = i;
                    }
                    temp_width += listview.Columns[i].Width;
                }

                // Rounding can miss the target total. Three columns of 1/3 each of 100 get 33
                // each, so the last one gets delta 1 and becomes 34.
                if (last_column >= 0)
                {
                    int delta = old_width - temp_width - empty_size;
                    listview.Columns[last_column].Width += delta;
                }

                listview.EndUpdate();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                block_calculate = false;
            }
        }

        void ListView_Resize(object sender, EventArgs e)
        {
            // After a skipped pass, a height-only change must still go through to the timer.
            if (!block_by_height)
            {
                if (old_width == listview.ClientSize.Width)
                {
                    return;
                }
            }

            block_by_height = false;

            // Only the width is updated while a tick is pending. The tick then uses the newest
            // value.
            lock (tmr)
            {
                old_width = listview.ClientSize.Width;

                if (tmr.Enabled)
                {
                    return;
                }

                tmr.Start();
            }
        }

        void ListView_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            // Cleared before the check, so the drag flag resets even for changes this class made
            // itself.
            block_resize = false;

            if (block_calculate)
            {
                return;
            }

            Calculate();
        }

        void listview_ColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
        {
            block_resize = true;
        }

        bool IsFixed(int col)
        {
            for (int i = 0; i < fixed_columns.Length; i++)
            {
                if (fixed_columns[i] == col)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fixed columns are left out of the fractions. Widths 96, 100 and 300 with column 0 fixed
        /// give fixed_width 96 and fractions 0, 0.25 and 0.75.
        /// </summary>
        void CalculateFixed()
        {
            int temp_width = 0;
            fixed_width = 0;

            for (int i = 0; i < listview.Columns.Count; i++)
            {
                if (IsFixed(i))
                {
                    fixed_width += listview.Columns[i].Width;
                }
                else
                {
                    temp_width += listview.Columns[i].Width;
                }
            }

            // Space to the right of the last column. CalculateColumns subtracts it again so the
            // gap keeps its size.
            empty_size = listview.ClientSize.Width - temp_width - fixed_width;

            for (int i = 0; i < listview.Columns.Count; i++)
            {
                if (IsFixed(i))
                {
                    coef_list[i] = 0;
                }
                else
                {
                    coef_list[i] = ((float)listview.Columns[i].Width) / ((float)temp_width);
                }
            }
        }

        /// <summary>
        /// With no fixed columns, every column shares the width in proportion to its current size.
        /// </summary>
        void Calculate()
        {
            if (fixed_columns != null)
            {
                CalculateFixed();
                return;
            }

            int temp_width = 0;

            for (int i = 0; i < listview.Columns.Count; i++)
            {
                temp_width += listview.Columns[i].Width;
            }

            empty_size = listview.ClientSize.Width - temp_width;

            for (int i = 0; i < listview.Columns.Count; i++)
            {
                coef_list[i] = ((float)listview.Columns[i].Width) / ((float)temp_width);
            }
        }

        void tmr_Tick(object sender, EventArgs e)
        {
            lock (tmr)
            {
                tmr.Stop();

                CalculateColumns();
            }
        }

        void InitListViewSaver(ListView listview)
        {
            this.listview = listview;

            // The array is sized to the column count at this moment, and every loop indexes it by
            // column.
            coef_list = new float[listview.Columns.Count];
            fixed_width = 0;
            old_width = listview.ClientSize.Width;

            // Runs before the event hooks, so the initial layout defines the fractions.
            Calculate();

            listview.BeginUpdate();

            // A temporary item is added to measure where rows start. Items.Clear then removes all
            // items, including any already present, so build the saver before filling the list.
            listview.Items.Add(String.Empty);
            min_height = listview.GetItemRect(0, ItemBoundsPortion.ItemOnly).Top;
            listview.Items.Clear();
            listview.EndUpdate();


            listview.ClientSizeChanged += new EventHandler(this.ListView_Resize);

            listview.ColumnWidthChanging += new ColumnWidthChangingEventHandler(listview_ColumnWidthChanging);

            listview.ColumnWidthChanged += new ColumnWidthChangedEventHandler(this.ListView_ColumnWidthChanged);

            // A one-millisecond interval makes the tick run soon after pending resize messages.
            // The handler stops the timer so each start gives exactly one pass.
            tmr.Interval = 1;
            tmr.Tick += new EventHandler(tmr_Tick);
        }

        public ListViewSaver(ListView listview)
        {
            InitListViewSaver(listview);
        }

        public ListViewSaver(ListView listview, int[] fixed_columns)
        {
            this.fixed_columns = fixed_columns;
            InitListViewSaver(listview);
        }
    }
}
