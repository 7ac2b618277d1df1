/*
 * Main window and entry point of a packet-filter front end. It edits an ordered list of filter
 * rules in a grid, serializes them into a versioned byte image, stores that image in the driver's
 * registry key and pushes it with a driver request. It also imports and exports the image as
 * checksummed files or as text. Each grid row keeps its rule object in Row.Tag and its bookkeeping
 * in cell tags, and jump targets are held as stable row ids that rule_id_2_num turns into rule
 * numbers only at save time. A background thread drains packet records into a shared ring buffer
 * and log records into files, while a one-second timer shows driver counters. Started with
 * arguments, Main skips the window, edits the stored rules and black list directly, and writes
 * what it did to cmdlog.txt.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.Reflection;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Net.NetworkInformation;
using System.ComponentModel;
using System.Net.Sockets;
using System.Diagnostics;
using Microsoft.Win32;

namespace IPFilterGUI {
    /// <summary>
    /// Grid columns by index: 0 number, 1 active, 2 log, 3 type, 4 name, 5 equal action, 6
    /// not-equal action, 7 direction, 8 interface index. Cell tags carry side data: [0] the clamped
    /// number during a number edit, [1] the column under edit, [2] non-null when the rule changed,
    /// [3] non-null when it moved, [4] the position used for the per-rule statistics request (-1
    /// before one is known), [5] serialized size, [6] description text, [7] the row's stable id.
    /// </summary>
    public class MainForm : System.Windows.Forms.Form {
        #region form elements
        private System.ComponentModel.IContainer components;
        internal System.Windows.Forms.DataGridView RulesList;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox RuleInfo;
        private System.Windows.Forms.ToolStripMenuItem edit_mi;
        private System.Windows.Forms.ToolStripMenuItem remove_mi;
        private System.Windows.Forms.ToolStripMenuItem copy_mi;
        private System.Windows.Forms.ToolStripMenuItem mcopy_mi;
        private System.Windows.Forms.ToolStripMenuItem replace_mi;
        private System.Windows.Forms.TextBox Stat_Equal;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox Stat_NotEqual;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.StatusBar statusBar1;
        private System.Windows.Forms.StatusBarPanel statusBarPanel1;
        private System.Windows.Forms.StatusBarPanel statusBarPanel2;
        private System.Windows.Forms.StatusBarPanel statusBarPanel3;
        private System.Windows.Forms.MenuItem menuItem7;
        private System.Windows.Forms.MenuItem menuItem8;
        private System.Windows.Forms.MenuItem menuItem9;
        private System.Windows.Forms.MenuItem menuItem10;
        private System.Windows.Forms.MenuItem menuItem11;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label4;
        /// <summary>
        /// The selected index is cast straight to FilterAction and set back from it, so the item
        /// order Drop, Pass is tied to those enum values.
        /// </summary>
        internal System.Windows.Forms.ComboBox Action;
        private System.Windows.Forms.TextBox Stat_Dropped;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox Stat_Passed;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox Stat_NoRule;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox Stat_Total;
        private System.Windows.Forms.TextBox AdapterName;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.StatusBarPanel statusBarPanel4;
        private System.Windows.Forms.MenuItem menuItem12;
        private System.Windows.Forms.MenuItem menuItem13;
        private System.Windows.Forms.DataGridViewTextBoxColumn RuleNumberColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn RuleActiveColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn RuleLogColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn RuleTypeColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn RuleNameColumn;
        private System.Windows.Forms.DataGridViewComboBoxColumn RuleEqualActionColumn;
        private System.Windows.Forms.DataGridViewComboBoxColumn RuleNotEqualActionColumn;
        private System.Windows.Forms.DataGridViewComboBoxColumn RuleDirectionColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn RuleIndexColumn;
        private System.Windows.Forms.MenuItem menuItem14;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem menuItem5;
        private System.Windows.Forms.MenuItem menuItem6;			
        private System.Windows.Forms.MenuItem menuItem15;
        private System.Windows.Forms.MenuItem menuItem16;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox Stat_BlackList;
        private System.Windows.Forms.MenuItem menuItem17;
        private System.Windows.Forms.MenuItem menuItem18;
        private System.Windows.Forms.MenuItem menuItem19;
        private System.Windows.Forms.MenuItem menuItem20;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.LinkLabel ApplyChanges;
        private System.Windows.Forms.LinkLabel CancelChanges;
        private System.Windows.Forms.LinkLabel BlackListBtn;
        private System.Windows.Forms.LinkLabel FixIndexes;
        #endregion

        #region driver control codes
        /// <summary>
        /// Driver request codes, passed unchanged as the control code of the ReadIo, WriteIo and
        /// RawIo calls below.
        /// </summary>
        private const uint START_FILTER = 1126310080;
        private const uint STOP_FILTER = 1126310084;
        private const uint FILTER_STATUS = 1126326472;
        private const uint APPLY_BLACKLIST = 1126342860;
        private const uint FILTER_STAT = 1126310096;
        private const uint APPLY_FILTER = 1126342868;
        private const uint CLEAR_FILTER = 1126310104;
        private const uint CLEAR_BLACKLIST = 1126310120;
        private const uint GET_NEXT_LOG = 1126326492;
        private const uint GET_REGISTRY_PATH = 1126326496;
        private const uint GET_NEXT_PACKET = 1126326500;
        private const uint BLACKLIST_STAT = 1126310124;
        #endregion

        #region IP protocol numbers
        /// <summary>
        /// Standard IP protocol numbers as carried in the IPv4 protocol field.
        /// </summary>
        internal const int IPPROTO_ICMP = 1;
        internal const int IPPROTO_TCP = 6;
        internal const int IPPROTO_UDP = 17;
        internal const int IPPROTO_GRE = 47;
        #endregion

        /// <summary>
        /// Current interface index to display name, rebuilt by GetAdaptersInfo; index 1 always
        /// holds the fixed loopback entry. SaveAdaptersInfo writes this map to the registry as the
        /// new baseline.
        /// </summary>
        internal static Dictionary<uint, string> adapter_info = new Dictionary<uint, string>();
        /// <summary>
        /// Reverse of adapter_info keyed by lower-cased name, used to find the present index of an
        /// interface known by a saved name.
        /// </summary>
        internal static Dictionary<string, uint> index_current = new Dictionary<string, uint>();
        /// <summary>
        /// Saved baseline of index to lower-cased name, read from the registry Index value, or null
        /// when none exists. After SaveAdaptersInfo it is the same dictionary object as
        /// adapter_info.
        /// </summary>
        internal static Dictionary<uint, string> index_diff = null;
        /// <summary>
        /// One driver handle shared by the static request helpers, the form handlers and the
        /// polling thread.
        /// </summary>
        private static Driver drv = new Driver();
        private bool driver_installed = false;
        private bool driver_opened = false;
        private bool changed = false;

        /// <summary>
        /// Cleared in FormClosing and read by the polling loop on another thread, hence volatile so
        /// the write is seen there.
        /// </summary>
        private static volatile bool running = true;
        /// <summary>
        /// Runs DrvPoll; it is started in MainForm_Load.
        /// </summary>
        private static Thread DrvPollThread = new Thread(DrvPoll);
        /// <summary>
        /// The single open IP monitor window, or null; see MenuIPMonitor_Click.
        /// </summary>
        internal static Control ipmon = null;

        /// <summary>
        /// Ring buffer of packet records, eight uints each, so 524288 uints hold 65536 records.
        /// Because the length is a multiple of eight, a record never straddles the wrap point. The
        /// writer and the reader both lock on this array.
        /// </summary>
        static uint[] packets = new uint[1024 * 512];
        /// <summary>
        /// Write index of the polling thread, counted in uints and always a multiple of eight.
        /// </summary>
        static volatile int cur_pos = 0;
        /// <summary>
        /// Read index of GetPacket; the buffer counts as empty when it equals cur_pos.
        /// </summary>
        static int app_cur_pos = 0;
        /// <summary>
        /// Receive buffer for one packet record; each request reuses it.
        /// </summary>
        static byte[] packet_res = new byte[8 * 4]; // 8 ints
        /// <summary>
        /// GetLogAndPacket reads the name at offset 0 as UTF-16, the flag at offset 256 and the
        /// description from offset 257 in the system ANSI code page.
        /// </summary>
        static byte[] log_res = new byte[256 + 1 + 256]; // name, pass flag, description

        /// <summary>
        /// Item object for the two action combo columns. Equality by action value lets a wrapper
        /// built in InitRulesParameters or CellEndEdit match the equal item placed in the column's
        /// list in MainForm_Load.
        /// </summary>
        private class FilterActionItem {
            public FilterAction action;

            public override string ToString() {
                return action.ToString();
            }

            public override bool Equals(object obj) {
                FilterActionItem fai = obj as FilterActionItem;
                if(fai == null)
                    return false;

                return (fai.action == action);
            }

            public override int GetHashCode() {
                return action.GetHashCode();
            }

            public FilterActionItem(FilterAction action)
            {
                this.action = action;
            }
        }

        /// <summary>
        /// Item object for the direction combo column, with value equality like FilterActionItem.
        /// </summary>
        private class FilterDirectionItem {
            public FilterDirection direction;

            /// <summary>
            /// InAndOut is shown as In/Out; the other directions use their enum names.
            /// </summary>
            public override string ToString() {
                return (direction == FilterDirection.InAndOut) ? "In/Out" : direction.ToString();
            }

            public override bool Equals(object obj) {
                FilterDirectionItem fdi = obj as FilterDirectionItem;
                if(fdi == null)
                    return false;

                return (fdi.direction == direction);
            }

            public override int GetHashCode() {
                return direction.GetHashCode();
            }

            public FilterDirectionItem(FilterDirection direction)
            {
                this.direction = direction;
            }
        }

        /// <summary>
        /// Source of the stable row ids kept in cell [7].Tag. It starts at 1, so a jump id of 0 can
        /// mean "no jump", which RulesListUpdateJump relies on.
        /// </summary>
        private int unique_rule_id = 1;
        /// <summary>
        /// Maps a stable row id to that row's current displayed rule number. CellValueChanged keeps
        /// it in step on every number change and deletes prune it; FilterToByteArray and
        /// FilterToText turn jump ids into numbers through it. Keys are boxed ints because cell
        /// tags are objects.
        /// </summary>
        internal Dictionary<object, uint> rule_id_2_num = new Dictionary<object, uint>();
        /// <summary>
        /// Program folder with a trailing separator; cmdlog.txt and the driver .sys files are
        /// looked up here.
        /// </summary>
        public string prog_path;

        /// <summary>
        /// Builds the controls, shows the version in the title, makes sure the driver service
        /// exists and is started, then opens it. The DriverInstalled and DriverOpened setters
        /// update the status bar panels as a side effect.
        /// </summary>
        public MainForm() {
            InitializeComponent();

            #region initialization

            Assembly a = Assembly.GetEntryAssembly();

            prog_path = Path.GetDirectoryName(a.Location) + Path.DirectorySeparatorChar;

            AssemblyName an = a.GetName();
            // ToString(3) gives major.minor.build.
            this.Text = "WelleZa Extended IP Filter & Monitor .NET v" + an.Version.ToString(3);

            // CheckDriver also starts a stopped service, so the open is tried right after a
            // successful check.
            if(CheckDriver("IPFilter")) {
                DriverInstalled = true;
                
                if(drv.Open("IPFilter"))
                    DriverOpened = true;
                else {
                    DriverOpened = false;
                    MessageBox.Show("Can't open driver: " + Marshal.GetLastWin32Error(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            } else {
                DriverInstalled = false;
                DriverOpened = false;
            }
            #endregion
        }

        #region command line

        /// <summary>
        /// Parses a list such as 3,5,10-12 into zero-based indexes [2,4,9,10,11]. Items that don't
        /// parse, starts of zero or below, and ranges whose start exceeds their end are skipped.
        /// Duplicates are kept, and an empty string yields an empty list rather than null.
        /// </summary>
        private static List<int> GetRulesList(string rules) {
            string[] items = rules.Split(new char[] { ',' });
            if(items == null || items.Length == 0)
                return null;

            List<int> res = new List<int>();
            foreach(string item in items) {
                // A dash marks a range, and only the first dash splits it.
                int pos = item.IndexOf('-');
                int first, last;
                if(pos < 0) {
                    if(Int32.TryParse(item, out first) && first > 0)
                        res.Add(first - 1);
                } else
                    if(Int32.TryParse(item.Remove(pos), out first) && Int32.TryParse(item.Substring(pos + 1), out last) && first <= last && first > 0) {
                        // Range bounds are inclusive one-based numbers, so the zero-based indexes
                        // run from first-1 to last-1.
                        for(int i = first - 1; i < last; i++)
                            res.Add(i);
                    }
            }
            return res;
        }

        /// <summary>
        /// Suffix for command-log lines: ": name" for named rules, empty for unnamed ones.
        /// </summary>
        private static string RuleLogName(FilterHeaderClass rule) {
            return rule.head.name != null ? ": " + rule.head.name : string.Empty;
        }

        /// <summary>
        /// Entry point. With no arguments it shows the window and with /? the usage text. With any
        /// other arguments it runs headless, applies the commands to the stored rules and black
        /// list, and returns -1 on failure, 1 when something was applied and 0 when nothing
        /// changed.
        /// </summary>
        [STAThread]
        private static int Main(string[] args) {
            bool created_new;
            // The named mutex limits the machine to one GUI or command run; the Global\ prefix
            // makes the name visible across sessions. created_new is false when another process
            // already holds a handle, and the exception below turns that into a message box. The
            // handle is released in the finally.
            Mutex mutex = new Mutex(false, "Global\\extendedipfiltermutex", out created_new);
            try {
                try {
                    if(!created_new)
                        throw new Exception("GUI is already running");

                    Application.EnableVisualStyles();
                    Application.DoEvents();
                    // The form is built in command mode too, because its constructor opens the
                    // driver and its methods do the loading, conversion and saving.
                    MainForm frm = new MainForm();

                    if(args.Length > 0) {
                        if(args[0] == "/?" || args[0] == "-?" || args[0] == "?") {
                            string usage = "Usage: IPFilter.exe [/import filename] [/import_text filename] command1 command2 ... commandN" + Environment.NewLine +
                                "Commands list" + Environment.NewLine +
                                "\tActivate rule: ruleon=1,2,...,N" + Environment.NewLine +
                                "\tDeactivate rule: ruleoff=1,2,...,N" + Environment.NewLine +
                                "\tReplace interface index: replaceindex=old-new" + Environment.NewLine +
                                "\tChange default action: defaultaction=action" + Environment.NewLine +
                                "\tAdd address to black list: blacklistadd=address,mask or blacklistadd=address,mask,name" + Environment.NewLine +
                                "\tRemove address from black list: blacklistremove=address,mask or blacklistremove=name" + Environment.NewLine +
                                "\tFix indexes of network interfaces if they are changed: fixindex" + Environment.NewLine +
                                "Examples" + Environment.NewLine +
                                "\tIPFilter.exe ruleon=3,5,10-20,22-25" + Environment.NewLine +
                                "\tIPFilter.exe ruleon=1-10 ruleoff=11,15,20-30 fixindex" + Environment.NewLine +
                                "\tIPFilter.exe replaceindex=any-2 replaceindex=3-10" + Environment.NewLine +
                                "\tIPFilter.exe ruleon=1-3 replaceindex=8-any" + Environment.NewLine +
                                "\tIPFilter.exe defaultaction=drop" + Environment.NewLine +
                                "\tIPFilter.exe replaceindex=3-12 defaultaction=pass" + Environment.NewLine +
                                "\tIPFilter.exe blacklistadd=192.168.1.10,255.255.255.255,spam" + Environment.NewLine +
                                "\tIPFilter.exe blacklistadd=192.168.1.11,255.255.255.255 blacklistadd=192.168.1.12,255.255.255.255" + Environment.NewLine +
                                "\tIPFilter.exe blacklistremove=192.168.1.10,255.255.255.255" + Environment.NewLine +
                                "\tIPFilter.exe blacklistremove=spam";
                            MessageBox.Show(usage, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return 0;
                        }

                        // Command log in the program folder, appended in UTF-16 on each run. Every
                        // step and failure is written here, since no window is shown.
                        using(StreamWriter log = new StreamWriter(frm.prog_path + "cmdlog.txt", true, Encoding.Unicode)) {
                            bool rules_changed = false;
                            bool blacklist_changed = false;
                            FilterHeaderClass[] rules = null;
                            // These defaults are overwritten by whichever loader runs; Drop is
                            // only the starting value.
                            FilterAction global_action = FilterAction.Drop;
                            int filter_size = 0;
                            int name_size = 0;
                            List<BlackListItem> black_list = null;

                            #region load current settings
                            try {
                                // An /import or /import_text first argument replaces the stored
                                // rules with those from the file named in args[1]. Both arguments
                                // stay in args and are later passed over by the command loop,
                                // because they match no command.
                                bool import_bin = String.Compare(args[0], "/import", true) == 0;
                                bool import_text = String.Compare(args[0], "/import_text", true) == 0;
                                if(import_bin || import_text) {
                                    if(args.Length < 2) {
                                        log.WriteLine(DateTime.Now.ToString() + " File name is not specified");
                                        return -1;
                                    }
                                    if(!File.Exists(args[1])) {
                                        log.WriteLine(DateTime.Now.ToString() + String.Format(" File '{0}' not exist", args[1]));
                                        return -1;
                                    }
                                    if(import_bin) {
                                        log.WriteLine(DateTime.Now.ToString() + " Import from file");
                                        // LoadFromFile verifies the MD5 header and throws on a
                                        // mismatch; the catch below logs it and the run ends with
                                        // -1.
                                        byte[] buf = frm.LoadFromFile(args[1]);
                                        if(buf == null) {
                                            log.Write(DateTime.Now.ToString() + " Can't load rules");
                                            return -1;
                                        }
                                        rules = frm.ByteArrayToFilter(buf, out global_action, out name_size, out filter_size);
                                    } else {
                                        log.WriteLine(DateTime.Now.ToString() + " Import from text file");
                                        using(StreamReader sr = new StreamReader(args[1], Encoding.Unicode)) {
                                            // Text import reads UTF-16, the encoding
                                            // MenuExportText_Click writes.
                                            rules = frm.TextArrayToFilter(sr, out global_action, out name_size, out filter_size);
                                        }
                                    }
                                    if(rules == null) {
                                        log.Write(DateTime.Now.ToString() + " Can't parse rules");
                                        return -1;
                                    }
                                    // Imported rules count as changed, so they are applied even
                                    // when no command follows.
                                    rules_changed = true;
                                } else {
                                    // Otherwise the run starts from the image in the driver's
                                    // registry key; a missing or zero-size image yields null and
                                    // ends the run with -1.
                                    byte[] buf = frm.GetCurrentFilterSettings();
                                    if(buf == null) {
                                        log.Write(DateTime.Now.ToString() + " Can't load rules");
                                        return -1;
                                    }
                                    rules = frm.ByteArrayToFilter(buf, out global_action, out name_size, out filter_size);
                                    if(rules == null) {
                                        log.Write(DateTime.Now.ToString() + " Can't parse rules");
                                        return -1;
                                    }
                                }

                                // The black list is loaded in both cases so the blacklist commands
                                // can edit it; when none is stored, an empty list is used.
                                byte[] blist = frm.GetCurrentBlackList();
                                if(blist != null) {
                                    int pos = 0;
                                    BlackListItem[] itm = frm.ByteArrayToBlackList(blist, ref pos);
                                    if(itm == null) {
                                        log.Write(DateTime.Now.ToString() + " Can't parse black list");
                                        return -1;
                                    }
                                    black_list = new List<BlackListItem>(itm);
                                } else
                                    black_list = new List<BlackListItem>();
                            } catch(Exception ex) {
                                log.WriteLine(DateTime.Now.ToString() + " " + ex.Message);
                                return -1;
                            }
                            #endregion

                            #region commands
                            // Every argument is tried as a command in order, including the import
                            // switch and the file name. Each is split once at '=', so a value may
                            // itself contain '='.
                            for(int arg = 0; arg < args.Length; arg++) {
                                string[] cmd = args[arg].Split(new char[] { '=' }, 2);

                                // fixindex takes no value, so it is tested before the '=' check.
                                // It maps each rule's index through the saved baseline (old index
                                // to name) and the current name-to-index map, then saves the
                                // current adapters as the new baseline.
                                if(String.Compare(cmd[0], "fixindex", true) == 0) {
                                    try {
                                        // Refresh the current maps first; GetIndexDifference reads
                                        // only the saved baseline.
                                        frm.GetAdaptersInfo();
                                        Dictionary<uint, string> diff = frm.GetIndexDifference();
                                        // With no saved baseline there is nothing to map, and the
                                        // baseline is not written either.
                                        if(diff == null)
                                            continue;
                                        log.WriteLine(DateTime.Now.ToString() + " Fixing indexes:");
                                        // Example: a rule on index 12, a baseline entry
                                        // 12;ethernet 2, and ethernet 2 now at index 15 gives 12
                                        // -> 15. Rules whose old index or name is unknown keep
                                        // their index.
                                        for(int k = 0; k < rules.Length; k++) {
                                            if(!diff.ContainsKey(rules[k].head.index))
                                                continue;
                                            string nm = diff[rules[k].head.index];
                                            if(nm == null)
                                                continue;
                                            nm = nm.ToLower();
                                            if(!index_current.ContainsKey(nm))
                                                continue;
                                            uint idx = index_current[nm];
                                            if(idx != rules[k].head.index) {
                                                rules_changed = true;
                                                log.WriteLine("\tRule #" + (k + 1).ToString() + RuleLogName(rules[k]) + " (" + rules[k].head.index.ToString() + " -> " + idx.ToString() + ")");
                                                rules[k].head.index = idx;
                                            }
                                        }
                                        // Saving replaces the baseline, so the same old indexes
                                        // can't be mapped again afterwards.
                                        frm.SaveAdaptersInfo();
                                    } catch(Exception ex) {
                                        log.WriteLine("fixindex: " + ex.Message);
                                    }
                                    continue;
                                }

                                // Every remaining command needs a value after '='.
                                if(cmd.Length < 2)
                                    continue;

                                if(String.Compare(cmd[0], "ruleon", true) == 0) {
                                    // Indexes past the end of the rule list are ignored; only
                                    // rules whose state actually flips are logged and count as a
                                    // change.
                                    List<int> lst = GetRulesList(cmd[1]);
                                    if(lst != null) {
                                        log.WriteLine(DateTime.Now.ToString() + " Activating rules:");
                                        foreach(int k in lst)
                                            if(k < rules.Length && !rules[k].head.active) {
                                                rules[k].head.active = true;
                                                rules_changed = true;
                                                log.WriteLine("\tRule #" + (k + 1).ToString() + RuleLogName(rules[k]));
                                            }
                                    }
                                } else if(String.Compare(cmd[0], "ruleoff", true) == 0) {
                                    List<int> lst = GetRulesList(cmd[1]);
                                    if(lst != null) {
                                        log.WriteLine(DateTime.Now.ToString() + " Deactivating rules:");
                                        foreach(int k in lst)
                                            if(k < rules.Length && rules[k].head.active) {
                                                rules[k].head.active = false;
                                                rules_changed = true;
                                                log.WriteLine("\tRule #" + (k + 1).ToString() + RuleLogName(rules[k]));
                                            }
                                    }
                                } else if(String.Compare(cmd[0], "replaceindex", true) == 0) {
                                    // The value is old-new, split at the first dash. "any" stands
                                    // for UInt32.MaxValue, the value the grid shows as Any. An
                                    // unparsable side skips the command.
                                    int pos = cmd[1].IndexOf('-');
                                    if(pos < 0)
                                        continue;
                                    string from_str = cmd[1].Remove(pos);
                                    string to_str = cmd[1].Substring(pos + 1);
                                    uint from_idx, to_idx;
                                    if(String.Compare(from_str, "any", true) == 0)
                                        from_idx = UInt32.MaxValue;
                                    else if(!UInt32.TryParse(from_str, out from_idx))
                                        continue;
                                    if(String.Compare(to_str, "any", true) == 0)
                                        to_idx = UInt32.MaxValue;
                                    else if(!UInt32.TryParse(to_str, out to_idx))
                                        continue;

                                    log.WriteLine(DateTime.Now.ToString() + " Replacing index " + (from_idx == UInt32.MaxValue ? "any" : from_idx.ToString()) + " -> " + (to_idx == UInt32.MaxValue ? "any" : to_idx.ToString()));
                                    // Every rule on the old index moves. When old and new are
                                    // equal the rules still count as changed.
                                    for(int k = 0; k < rules.Length; k++)
                                        if(rules[k].head.index == from_idx) {
                                            rules[k].head.index = to_idx;
                                            rules_changed = true;
                                            log.WriteLine("\tRule #" + (k + 1).ToString() + RuleLogName(rules[k]));
                                        }
                                } else if(String.Compare(cmd[0], "defaultaction", true) == 0) {
                                    // Next serves as a "not recognised" marker here; only drop or
                                    // pass, in any letter case, change the default action.
                                    FilterAction act = FilterAction.Next;
                                    if(String.Compare(cmd[1], "drop", true) == 0)
                                        act = FilterAction.Drop;
                                    else if(String.Compare(cmd[1], "pass", true) == 0)
                                        act = FilterAction.Pass;
                                    if(act != FilterAction.Next && global_action != act) {
                                        log.WriteLine(DateTime.Now.ToString() + " Changing default action: " + global_action.ToString() + " -> " + act.ToString());
                                        global_action = act;
                                        rules_changed = true;
                                    }
                                } else if(String.Compare(cmd[0], "blacklistadd", true) == 0) {
                                    // At most three parts, so a name after the second comma may
                                    // itself contain commas. The address and mask must both parse
                                    // or the command is skipped; a duplicate entry is simply added
                                    // again.
                                    string[] prm = cmd[1].Split(new char[] { ',' }, 3);
                                    IPAddress addr, mask;
                                    if(prm.Length >= 2 && IPAddress.TryParse(prm[0], out addr) && IPAddress.TryParse(prm[1], out mask)) {
                                        BlackListItem bli = new BlackListItem(prm.Length > 2 ? prm[2] : null, addr, mask);
                                        black_list.Add(bli);
                                        log.WriteLine(DateTime.Now.ToString() + " Adding to black list: " + bli.addr.ToString() + "; " + bli.mask.ToString() + (bli.name != null ? "; " + bli.name : ""));
                                        blacklist_changed = true;
                                    }
                                } else if(String.Compare(cmd[0], "blacklistremove", true) == 0) {
                                    // Two parts remove entries by address and mask; one part
                                    // removes entries by exact, case-sensitive name. Every match
                                    // is removed.
                                    string[] prm = cmd[1].Split(new char[] { ',' }, 2);
                                    if(prm.Length == 2) {
                                        IPAddress addr, mask;
                                        if(IPAddress.TryParse(prm[0], out addr) && IPAddress.TryParse(prm[1], out mask)) {
                                            int k = 0;
                                            // k advances only when nothing was removed, because a
                                            // removal shifts the next item into slot k.
                                            while(k < black_list.Count) {
                                                BlackListItem bli = black_list[k];
                                                if(bli.addr.Equals(addr) && bli.mask.Equals(mask)) {
                                                    black_list.Remove(bli);
                                                    log.WriteLine(DateTime.Now.ToString() + " Removing from black list: " + bli.addr.ToString() + "; " + bli.mask.ToString() + (bli.name != null ? "; " + bli.name : ""));
                                                    blacklist_changed = true;
                                                } else
                                                    k++;
                                            }
                                        }
                                    } else if(prm.Length == 1) {
                                        int k = 0;
                                        while(k < black_list.Count) {
                                            BlackListItem bli = black_list[k];
                                            if(bli.name != null && String.Compare(bli.name, prm[0]) == 0) {
                                                black_list.Remove(bli);
                                                log.WriteLine(DateTime.Now.ToString() + " Removing from black list: " + bli.addr.ToString() + "; " + bli.mask.ToString() + (bli.name != null ? "; " + bli.name : ""));
                                                blacklist_changed = true;
                                            } else
                                                k++;
                                        }
                                    }
                                }
                            }
                            #endregion

                            #region apply
                            // Stays 0 when nothing changed. A failed apply returns -1 at once and
                            // skips the black list.
                            int result = 0;
                            if(rules_changed) {
                                try {
                                    log.Write(DateTime.Now.ToString() + " Applying rules: ");
                                    // Loaded jumps hold zero-based positions; position k is rule
                                    // number k+1.
                                    for(int k = 0; k < rules.Length; k++)
                                        frm.rule_id_2_num[k] = (uint)(k + 1);
                                    // With the identity map just built, FilterToByteArray turns
                                    // each stored jump position k into (k+1)-1 = k, so jumps keep
                                    // their targets.
                                    byte[] res = frm.FilterToByteArray(rules, filter_size, name_size, global_action);
                                    // Writes the image to the registry and asks the driver to
                                    // apply it; either failure throws.
                                    frm.ApplyRulesChanges(res);
                                    log.WriteLine("success");
                                    result = 1;
                                } catch(Exception ex) {
                                    log.WriteLine("failed - " + ex.Message);
                                    return -1;
                                }
                            }
                            if(blacklist_changed) {
                                try {
                                    log.Write(DateTime.Now.ToString() + " Applying black list: ");
                                    // show_error false makes SaveBlackList rethrow, so a failure
                                    // reaches this catch and the log.
                                    frm.SaveBlackList(black_list.ToArray(), false);
                                    log.WriteLine("success");
                                    result = 1;
                                } catch(Exception ex) {
                                    log.WriteLine("failed - " + ex.Message);
                                    return -1;
                                }
                            }
                            if(!blacklist_changed && !rules_changed)
                                log.WriteLine(DateTime.Now.ToString() + " It is not made any changes");
                            return result;
                            #endregion
                        }
                    }

                    // GUI mode; runs until the window closes.
                    Application.Run(frm);
                } catch(Exception ex) {
                    // Any exception escaping startup or the message loop closes the driver handle
                    // before it is reported.
                    drv.Close();
                    MessageBox.Show(ex.Message, "Error (Main)", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            } finally {
                // Releases this process's mutex handle; once no handle remains, a later run sees
                // created_new true.
                mutex.Close();
            }
            return 0;
        }

        #endregion

        #region little and big endian functions
        /// <summary>
        /// Writes val little-endian at pos and advances pos by 4, so 0x01020304 becomes the bytes
        /// 04 03 02 01. The caller must leave four bytes of room.
        /// </summary>
        public static void Int32ToArray(byte[] res, ref int pos, int val) {
            res[pos++] = (byte)(val & 255);
            val = val >> 8;
            res[pos++] = (byte)(val & 255);
            val = val >> 8;
            res[pos++] = (byte)(val & 255);
            val = val >> 8;
            res[pos++] = (byte)(val & 255);
        }
        /// <summary>
        /// Same byte layout for an unsigned value.
        /// </summary>
        public static void UInt32ToArray(byte[] res, ref int pos, uint val) {
            res[pos++] = (byte)(val & 255);
            val = val >> 8;
            res[pos++] = (byte)(val & 255);
            val = val >> 8;
            res[pos++] = (byte)(val & 255);
            val = val >> 8;
            res[pos++] = (byte)(val & 255);
        }
        /// <summary>
        /// Writes the low 16 bits little-endian in two bytes; higher bits are dropped.
        /// </summary>
        public static void Int16ToArray(byte[] res, ref int pos, int val) {
            res[pos++] = (byte)(val & 255);
            val = val >> 8;
            res[pos++] = (byte)(val & 255);
        }
        /// <summary>
        /// Reads four little-endian bytes. C# evaluates operands left to right, so the pos++ reads
        /// happen in byte order. A top byte of 0x80 or more gives a negative result.
        /// </summary>
        public static int ArrayToInt32(byte[] res, ref int pos) {
            return res[pos++] | (res[pos++] << 8) | (res[pos++] << 16) | (res[pos++] << 24);
        }
        /// <summary>
        /// The casts to uint keep a high top byte from making the value negative.
        /// </summary>
        public static uint ArrayToUInt32(byte[] res, ref int pos) {
            return res[pos++] | ((uint)res[pos++] << 8) | ((uint)res[pos++] << 16) | ((uint)res[pos++] << 24);
        }
        /// <summary>
        /// Two bytes with no sign extension, so the result lies in 0..65535.
        /// </summary>
        public static int ArrayToInt16(byte[] res, ref int pos) {
            return res[pos++] | (res[pos++] << 8);
        }
        #endregion

        /// <summary>
        /// Runs each second on the UI thread. It reads the global counters into stat and, when
        /// exactly one cell is selected, the rule's equal and not-equal counters as well. A failed
        /// read shows "Error: code" in the affected boxes. An exception stops the timer for the
        /// rest of the session.
        /// </summary>
        private void tmr_Tick(object sender, EventArgs e) {
            try {
                if(!DriverOpened)
                    return;
                
                // Nine counters: 0 dropped, 1 passed, 2 no rule, 3 total, 6 black list, 7 and 8
                // the selected rule's equal and not-equal hits.
                ulong[] stat = new ulong[7+1+1];
                int res;

                if(RulesList.SelectedCells.Count == 1) {
                    DataGridViewRow row = RulesList.SelectedCells[0].OwningRow;
                    // A changed rule has no matching entry in the applied filter, so its counters
                    // show 0 and only the global counters are read.
                    if(row.Cells[2].Tag != null) {
                        Stat_Equal.Text = "0";
                        Stat_NotEqual.Text = "0";
                        res = GetFilterStatisticsWOF(stat);
                    } else {
                        // Cell [4].Tag is a boxed int. It must be unboxed as int before widening,
                        // because unboxing straight to ulong throws.
                        res = GetFilterStatistics((ulong)(int)row.Cells[4].Tag, stat);
                        if(res != 0) {
                            Stat_Equal.Text = "Error: " + res;
                            Stat_NotEqual.Text = Stat_Equal.Text;
                        } else {
                            Stat_Equal.Text = stat[7].ToString();
                            Stat_NotEqual.Text = stat[8].ToString();
                        }
                    }
                } else {
                    res = GetFilterStatisticsWOF(stat);
                }

                if(res != 0) {
                    Stat_Dropped.Text = "Error: " + res;
                    Stat_Passed.Text = Stat_Dropped.Text;
                    Stat_NoRule.Text = Stat_Dropped.Text;
                    Stat_Total.Text = Stat_Dropped.Text;
                    Stat_BlackList.Text = Stat_Dropped.Text;
                } else {
                    Stat_Dropped.Text = stat[0].ToString();
                    Stat_Passed.Text = stat[1].ToString();
                    Stat_NoRule.Text = stat[2].ToString();
                    Stat_Total.Text = stat[3].ToString();
                    Stat_BlackList.Text = stat[6].ToString();
                }
            } catch(Exception ex) {
                tmr.Stop();
                MessageBox.Show(ex.Message, "Error (tmr)", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #region filter GUI-DRV interaction
        /// <summary>
        /// Reads the saved baseline into index to lower-cased name: the Index multi-string under
        /// the driver's registry key, each entry "index;name". Entries without ';' or with a
        /// non-numeric index are skipped, and the first entry for an index wins. Returns null when
        /// the path, key or value is missing.
        /// </summary>
        internal Dictionary<uint, string> GetIndexDifference() {
            string path = GetRegistryPath();
            if(path == null)
                return null;

            RegistryKey key = Registry.LocalMachine.OpenSubKey(path);
            Dictionary<uint, string> res = new Dictionary<uint, string>();
            if(key == null)
                return null;
            else {
                try {
                    string[] str = key.GetValue("Index") as string[];
                    if(str == null) {
                        key.Close();
                        return null;
                    }

                    for(int i = 0; i < str.Length; i++) {
                        int idx = str[i].IndexOf(';');
                        uint u;
                        // Example: "12;Ethernet 2" gives 12 -> "ethernet 2"; the name is
                        // everything after the first ';'.
                        if(idx >= 0 && UInt32.TryParse(str[i].Substring(0, idx), out u)) {
                            string s = str[i].Substring(idx + 1).ToLower();
                            if(!res.ContainsKey(u)) {
                                res.Add(u, s);
                            }
                        }
                    }
                } catch {
                    key.Close();
                    throw;
                }
                key.Close();
                return res;
            }
        }
        /// <summary>
        /// Writes adapter_info to the Index value as "index;name" entries, making the current
        /// adapters the baseline that later fix-ups map from, and points index_diff at it. Nothing
        /// is written when the map is empty or the key can't be opened.
        /// </summary>
        internal void SaveAdaptersInfo() {
            List<string> str = new List<string>();
            foreach(KeyValuePair<uint, string> k in adapter_info) {
                str.Add(String.Format("{0};{1}", k.Key, k.Value));
            }
            if(str.Count == 0)
                return;

            string path = GetRegistryPath();
            if(path == null)
                return;

            // The true argument requests write access; a missing key is not created here.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(path, true);
            if(key == null)
                return;
            else {
                try {
                    key.SetValue("Index", str.ToArray(), RegistryValueKind.MultiString);
                } catch {
                    key.Close();
                    throw;
                }
                // index_diff now shares the adapter_info object, so a later GetAdaptersInfo refill
                // changes both.
                index_diff = adapter_info;
                key.Close();
            }
        }

        /// <summary>
        /// Rebuilds both current maps from the machine's interfaces, keyed by IPv4 interface index.
        /// Index 1 is preset to a fixed loopback name, and interfaces without IPv4 properties are
        /// left out.
        /// </summary>
        internal void GetAdaptersInfo() {
            adapter_info.Clear();
            index_current.Clear();
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            string adapter = "MS TCP Loopback interface";
            adapter_info.Add(1, adapter);
            index_current.Add(adapter.ToLower(), 1);
            foreach(NetworkInterface nic in adapters) {
                // Dictionary.Add throws on a repeated index or lower-cased name; the empty catch
                // then skips the rest of that interface, as it does for one whose properties can't
                // be read.
                try {
                    IPInterfaceProperties ip_props = nic.GetIPProperties();
                    if(ip_props != null) {
                        IPv4InterfaceProperties ipv4_props = ip_props.GetIPv4Properties();
                        if(ipv4_props != null) {
                            adapter_info.Add((uint)ipv4_props.Index, nic.Name);
                            index_current.Add(nic.Name.ToLower(), (uint)ipv4_props.Index);
                        }
                    }
                } catch { }
            }
        }

        /// <summary>
        /// Body of the polling thread: drains the driver's packet and log queues about once a
        /// millisecond until running is cleared. An exception ends the thread after a message box.
        /// </summary>
        public static void DrvPoll() {
            try {
                while(running) {
                    GetLogAndPacket();
                    Thread.Sleep(1);
                }
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error (drvpl)", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #region common filter functions
        /// <summary>
        /// Returns the rule image last stored in the driver's key, or null when the key is missing
        /// or FilterSize is absent or zero. Throws when the driver is not open, when no registry
        /// path comes back, or when the stored size disagrees with the data.
        /// </summary>
        private byte[] GetCurrentFilterSettings() {
            if(!DriverOpened)
                throw new Exception("Driver is not opened");

            string path = GetRegistryPath();
            if(path == null)
                throw new Exception("Can't get registry path");

            int filter_size;
            byte[] res;

            RegistryKey key = Registry.LocalMachine.OpenSubKey(path);
            if(key == null)
                return null;
            else {
                try {
                    object o = key.GetValue("FilterSize");
                    if(o == null)
                        filter_size = 0;
                    else
                        filter_size = (int)o;

                    o = key.GetValue("FilterData");
                    if(o == null)
                        res = null;
                    else
                        res = (byte[])o;
                } catch {
                    key.Close();
                    throw;
                } 
                key.Close();

                if(filter_size == 0)
                    return null;

                // FilterSize and FilterData are written as a pair, so a mismatch means the stored
                // pair is inconsistent.
                if(filter_size != res.Length)
                    throw new Exception("Invalid data in registry");
            }

            return res;
        }
        /// <summary>
        /// Same pattern for BlackListSize and BlackListData, the pair SaveBlackList writes.
        /// </summary>
        private byte[] GetCurrentBlackList() {
            if(!DriverOpened)
                throw new Exception("Driver is not opened");

            string path = GetRegistryPath();
            if(path == null)
                throw new Exception("Can't get registry path");

            int blist_size;
            byte[] blist;

            RegistryKey key = Registry.LocalMachine.OpenSubKey(path);
            if(key == null)
                return null;
            else {
                try {
                    object o = key.GetValue("BlackListSize");
                    if(o == null)
                        blist_size = 0;
                    else
                        blist_size = (int)o;

                    o = key.GetValue("BlackListData");
                    if(o == null)
                        blist = null;
                    else
                        blist = (byte[])o;
                } catch {
                    key.Close();
                    throw;
                }
                key.Close();

                if(blist_size == 0)
                    return null;

                if(blist_size != blist.Length)
                    throw new Exception("Invalid data in registry");
            }

            return blist;
        }
        /// <summary>
        /// Saves an image as a file laid out as the 16-byte MD5 of the data followed by the data
        /// itself, the layout LoadFromFile checks. A null image counts as done and returns true;
        /// false means the save dialog was cancelled.
        /// </summary>
        private bool ExportSettings(byte[] st) {
            if(st == null)
                return true;

            saveFileDialog1.Filter = "Extended IPFilter files (*.eif)|*.eif|All files|*.*";
            if(saveFileDialog1.ShowDialog() != DialogResult.OK)
                return false;

            using(FileStream fs = new FileStream(saveFileDialog1.FileName, FileMode.Create)) {
                MD5CryptoServiceProvider prov = new MD5CryptoServiceProvider();
                byte[] hash = prov.ComputeHash(st);

                // An MD5 hash is always 16 bytes.
                fs.Write(hash, 0, 16);
                fs.Write(st, 0, st.Length);
            }
            return true;
        }
        /// <summary>
        /// Builds the version 2 image: byte 0 version, byte 1 default action, then the rule count,
        /// the name area size and a zero int32, then one int32 offset per rule, the name area and
        /// the rule bodies. Example: 3 rules with bodies totalling 300 bytes and the names "a" and
        /// "web" give name_size (2+4)*2 = 12 and a buffer of 300+14+12+12 = 338 bytes, with the
        /// bodies from offset 38.
        /// </summary>
        private byte[] FilterToByteArray(FilterHeaderClass[] rules, int filter_size, int name_size, FilterAction global_action) {
            byte[] res = new byte[filter_size + 2 + 4 + 4 + 4 + rules.Length * 4 + name_size];
            res[0] = 2;
            res[1] = (byte)global_action;
            int pos = 2;

            Int32ToArray(res, ref pos, rules.Length);
            Int32ToArray(res, ref pos, name_size);
            Int32ToArray(res, ref pos, 0);

            // Skip the offset table; the loop below fills it while pos walks the bodies.
            pos = pos + rules.Length * 4;

            // Gives each named rule its offset in the name area: the name's length in UTF-16 bytes
            // plus a two-byte terminator. Unnamed rules get 0. With "a" then "web", the names
            // start at 26 and 30 and the bodies at 38, which lines up only when name_size was
            // summed the same way.
            for(int i = 0; i < rules.Length; i++)
                if(rules[i].head.name != null) {
                    rules[i].head.name_pos = (uint)pos;
                    pos += rules[i].head.name.Length * 2 + 2;
                } else
                    rules[i].head.name_pos = 0;

            // table_pos walks the offset table, which begins right after the 14-byte header.
            int table_pos = 2 + 4 + 4 + 4;
            for(int i = 0; i < rules.Length; i++) {
                // Record where this rule's body starts before it is written.
                Int32ToArray(res, ref table_pos, pos);

                // Keep the stable row ids so they can be put back after writing.
                int eji = rules[i].head.equal_jump_id;
                int nji = rules[i].head.notequal_jump_id;

                // A Jump target is stored as a zero-based position: the displayed number found for
                // its row id, minus one. A target that is no longer mapped, as after a delete,
                // fails the whole build.
                if(rules[i].head.equal_action == FilterAction.Jump) {
                    if(!rule_id_2_num.ContainsKey(rules[i].head.equal_jump_id))
                        throw new Exception("Rule #" + (i + 1) + ": Invalid jump");
                    else
                        rules[i].head.equal_jump_id = (int)rule_id_2_num[rules[i].head.equal_jump_id] - 1;
                }

                if(rules[i].head.notequal_action == FilterAction.Jump) {
                    if(!rule_id_2_num.ContainsKey(rules[i].head.notequal_jump_id))
                        throw new Exception("Rule #" + (i + 1) + ": Invalid jump");
                    else
                        rules[i].head.notequal_jump_id = (int)rule_id_2_num[rules[i].head.notequal_jump_id] - 1;
                }

                // The rule writes itself at pos and advances pos past its body.
                rules[i].ToByteArray(res, ref pos);

                // Put the row ids back so the grid keeps working with ids.
                rules[i].head.equal_jump_id = eji;
                rules[i].head.notequal_jump_id = nji;
            }
            return res;
        }
        /// <summary>
        /// Collects the rules in row order, which matches rule numbers once the grid is sorted by
        /// column 0. It sums body sizes from cell [5].Tag and name bytes the way the buffer layout
        /// expects, and takes the default action from the Action combo.
        /// </summary>
        private byte[] FilterToByteArray() {
            int filter_size = 0;
            int name_size = 0;
            for(int i = 0; i < RulesList.Rows.Count; i++) {
                DataGridViewRow row = RulesList.Rows[i];
                FilterHeaderClass fhc = row.Tag as FilterHeaderClass;
                filter_size += (int)row.Cells[5].Tag;
                if(fhc.head.name != null)
                    name_size += fhc.head.name.Length + 1;
            }

            // Characters plus one terminator per name, times two bytes per UTF-16 unit.
            name_size = name_size * 2;
            
            FilterHeaderClass[] rules = new FilterHeaderClass[RulesList.Rows.Count];

            for(int i = 0; i < RulesList.Rows.Count; i++)
                rules[i] = RulesList.Rows[i].Tag as FilterHeaderClass;
            
            return FilterToByteArray(rules, filter_size, name_size, (FilterAction)Action.SelectedIndex);
        }
        /// <summary>
        /// Writes the text form that TextArrayToFilter reads: a comment line, the default action
        /// byte, then for each rule a "filter=type" line followed by the rule's own text. Jump
        /// targets are written as one-based rule numbers, unlike the zero-based positions of the
        /// binary image.
        /// </summary>
        private void FilterToText(TextWriter tw) {
            tw.WriteLine("; Default action");
            tw.WriteLine(((byte)Action.SelectedIndex).ToString());
            
            int eji, nji;

            for(int i = 0; i < RulesList.Rows.Count; i++) {
                DataGridViewRow row = RulesList.Rows[i];
                FilterHeaderClass fhc = row.Tag as FilterHeaderClass;
                tw.WriteLine("filter=" + ((byte)fhc.head.type).ToString());

                eji = fhc.head.equal_jump_id;
                nji = fhc.head.notequal_jump_id;

                if(fhc.head.equal_action == FilterAction.Jump) {
                    if(!rule_id_2_num.ContainsKey(fhc.head.equal_jump_id))
                        throw new Exception("Rule #" + (i + 1) + ": Invalid jump");
                    else
                        fhc.head.equal_jump_id = (int)rule_id_2_num[fhc.head.equal_jump_id];
                }

                if(fhc.head.notequal_action == FilterAction.Jump) {
                    if(!rule_id_2_num.ContainsKey(fhc.head.notequal_jump_id))
                        throw new Exception("Rule #" + (i + 1) + ": Invalid jump");
                    else
                        fhc.head.notequal_jump_id = (int)rule_id_2_num[fhc.head.notequal_jump_id];
                }
                
                // The rule writes its own fields; its row ids are swapped back right after.
                fhc.ConvertToString(tw);

                fhc.head.equal_jump_id = eji;
                fhc.head.notequal_jump_id = nji;
            }
        }
        /// <summary>
        /// Parses a version 1 or 2 image back into rule objects. It reports the default action, the
        /// name area size and the summed body size needed to rebuild the same image. Version 1 has
        /// no name area, so name_size is computed from the names read. Returns null for any other
        /// version or an unknown rule type.
        /// </summary>
        private FilterHeaderClass[] ByteArrayToFilter(byte[] res, out FilterAction global_action, out int name_size, out int filter_size) {
            global_action = FilterAction.Drop;
            int pos = 0;
            byte ver = res[pos++];

            name_size = 0;
            filter_size = 0;
            switch(ver) {
                case 1:
                case 2:
                    global_action = (FilterAction)res[pos++];
                    int rules_count = ArrayToInt32(res, ref pos);
                    if(ver == 2) {
                        name_size = ArrayToInt32(res, ref pos);
                        // Skip the zero int32.
                        ArrayToInt32(res, ref pos);
                        // Jump past the offset table and the name area, so pos reaches the first
                        // body and the bodies are read in sequence.
                        pos = pos + rules_count * 4 + name_size;
                    }

                    FilterHeaderClass[] rules = new FilterHeaderClass[rules_count];
                    for(int k = 0; k < rules_count; k++) {
                        // Peek at the type byte without advancing; the item's reader starts at the
                        // rule's first byte.
                        FilterType t = (FilterType)res[pos];
                        switch(t) {
                            case FilterType.IP4: {
                                    IP4FilterItem fd = new IP4FilterItem(ver);
                                    fd.FromByteArray(res, ref pos);
                                    filter_size += fd.Size;
                                    rules[k] = fd;
                                } break;
                            case FilterType.TCP:
                            case FilterType.UDP:
                            // Speed rules are loaded as TCP rules.
                            case FilterType.Speed: {
                                    if(t == FilterType.Speed)
                                        t = FilterType.TCP;
                                    TCPUDPFilterItem fd = new TCPUDPFilterItem(t, ver);
                                    fd.FromByteArray(res, ref pos);
                                    filter_size += fd.Size;
                                    rules[k] = fd;
                                } break;
                            case FilterType.ICQUIN: {
                                    ICQUINFilterItem fd = new ICQUINFilterItem(ver);
                                    fd.FromByteArray(res, ref pos);
                                    filter_size += fd.Size;
                                    rules[k] = fd;
                                } break;
                            case FilterType.ICMP: {
                                    ICMPFilterItem fd = new ICMPFilterItem(ver);
                                    fd.FromByteArray(res, ref pos);
                                    filter_size += fd.Size;
                                    rules[k] = fd;
                                } break;
                            case FilterType.Content: {
                                    ASCIITextFilterItem fd = new ASCIITextFilterItem(ver);
                                    fd.FromByteArray(res, ref pos);
                                    filter_size += fd.Size;
                                    rules[k] = fd;
                                } break;
                            default:
                                return null;
                        }
                        // Version 1 stores no name area size, so it is rebuilt the way
                        // FilterToByteArray() computes it.
                        if(ver == 1)
                            if(rules[k].head.name != null)
                                name_size += rules[k].head.name.Length + 1;
                    }
                    if(ver == 1)
                        name_size = name_size * 2;
                    return rules;
            }
            return null;
        }
        /// <summary>
        /// Parses the text form. The first line that is neither empty nor starts with ';' is the
        /// default action byte. Each later line containing "filter=" starts a rule whose type
        /// number follows the last '='. Returns null on an unknown type; Byte.Parse throws on a
        /// malformed number.
        /// </summary>
        private FilterHeaderClass[] TextArrayToFilter(TextReader tr, out FilterAction global_action, out int name_size, out int filter_size) {
            global_action = FilterAction.Drop;
            name_size = 0;
            filter_size = 0;

            string txt;
            while((txt = tr.ReadLine()) != null)
                if(txt.Length != 0 && txt[0] != ';') {
                    global_action = (FilterAction)Byte.Parse(txt);
                    break;
                }

            List<FilterHeaderClass> rules = new List<FilterHeaderClass>();
            while((txt = tr.ReadLine()) != null)
                if(txt.Length != 0 && txt[0] != ';' && txt.Contains("filter=")) {
                    FilterType t = (FilterType)Byte.Parse(txt.Substring(txt.LastIndexOf('=') + 1));

                    // Peek sees only the next character, so every following line that starts with
                    // ';' is skipped before the rule reads its own lines.
                    while(tr.Peek() == ';')
                        tr.ReadLine();

                    switch(t) {
                        case FilterType.IP4: {
                                // Items created from text are given version 0.
                                IP4FilterItem fd = new IP4FilterItem(0);
                                fd.ConvertFromString(tr);
                                filter_size += fd.Size;
                                rules.Add(fd);
                            } break;
                        case FilterType.TCP:
                        case FilterType.UDP:
                        case FilterType.Speed: {
                                if(t == FilterType.Speed)
                                    t = FilterType.TCP;
                                TCPUDPFilterItem fd = new TCPUDPFilterItem(t, 0);
                                fd.ConvertFromString(tr);
                                filter_size += fd.Size;
                                rules.Add(fd);
                            } break;
                        case FilterType.ICQUIN: {
                                ICQUINFilterItem fd = new ICQUINFilterItem(0);
                                fd.ConvertFromString(tr);
                                filter_size += fd.Size;
                                rules.Add(fd);
                            } break;
                        case FilterType.ICMP: {
                                ICMPFilterItem fd = new ICMPFilterItem(0);
                                fd.ConvertFromString(tr);
                                filter_size += fd.Size;
                                rules.Add(fd);
                            } break;
                        case FilterType.Content: {
                                ASCIITextFilterItem fd = new ASCIITextFilterItem(0);
                                fd.ConvertFromString(tr);
                                filter_size += fd.Size;
                                rules.Add(fd);
                            } break;
                        default:
                            return null;
                    }
                    FilterHeaderClass fhc = rules[rules.Count - 1];
                    if(fhc.head.name != null)
                        name_size += fhc.head.name.Length + 1;
                    // Text stores one-based rule numbers. Decrementing gives the zero-based
                    // positions the binary loader yields, so both feed ArrayToFilter alike: a jump
                    // to rule 3 becomes position 2.
                    if(fhc.head.equal_action == FilterAction.Jump)
                        fhc.head.equal_jump_id--;
                    if(fhc.head.notequal_action == FilterAction.Jump)
                        fhc.head.notequal_jump_id--;
                }

            name_size = name_size * 2;
            return rules.ToArray();
        }
        #endregion

        #region common rule list functions
        /// <summary>
        /// Fills the grid from loaded rules, either replacing the list or appending to it. The
        /// default action is taken only when the list is replaced or was empty, and only if it is
        /// Drop or Pass. item_changed marks the new rows as changed, and cell [4].Tag gets each
        /// rule's position in the loaded array.
        /// </summary>
        private void ArrayToFilter(FilterHeaderClass[] rules, bool item_changed, bool append, FilterAction act) {
            if(!append) {
                RulesList.Rows.Clear();
                last_rule_number = 1;
            }
            // Rows before idx_off already existed, so loaded positions are offset by it.
            int idx_off = RulesList.Rows.Count;
            if(!append || RulesList.Rows.Count == 0)
                if(act == FilterAction.Drop || act == FilterAction.Pass)
                    Action.SelectedIndex = (byte)act;

            for(int i = 0; i < rules.Length; i++) {
                int row = RulesList.Rows.Add();
                // Setting the number raises CellValueChanged, which gives the row its stable id in
                // cell [7].Tag before any rule is attached to the row.
                RulesList[0, row].Value = last_rule_number++;

                if(item_changed)
                    RulesList[2, row].Tag = string.Empty;

                InitRulesParameters(rules[i].head.type, rules[i], row);
                RulesList[4, row].Tag = i;
            }

            // Second pass: once every new row has an id, the zero-based jump positions become row
            // ids. Example: when appending to 5 rows, a jump to position 1 refers to row index 6
            // and takes that row's id. A position beyond the last row throws.
            for(int row = idx_off; row < RulesList.Rows.Count; row++) {
                FilterHeaderClass fhc = RulesList.Rows[row].Tag as FilterHeaderClass;
                if(fhc.head.equal_action == FilterAction.Jump)
                    fhc.head.equal_jump_id = (int)RulesList[7, fhc.head.equal_jump_id + idx_off].Tag;
                if(fhc.head.notequal_action == FilterAction.Jump)
                    fhc.head.notequal_jump_id = (int)RulesList[7, fhc.head.notequal_jump_id + idx_off].Tag;
            }

        }
        /// <summary>
        /// Reads the text form straight into grid rows, marking each row changed and setting cell
        /// [4].Tag to its order in the file. Jump values are kept exactly as read. Returns false on
        /// an unknown type; rows added up to that point stay in the grid.
        /// </summary>
        private bool TextToFilter(TextReader tr, bool append) {
            if(!append) {
                RulesList.Rows.Clear();
                last_rule_number = 1;
            }
            
            string txt;
            while((txt = tr.ReadLine()) != null)
                if(txt.Length != 0 && txt[0] != ';') {
                    FilterAction act = (FilterAction)Byte.Parse(txt);
                    // The default action is applied only for a replaced or empty list, and only
                    // when it is Drop or Pass.
                    if((!append || RulesList.Rows.Count == 0) && (act == FilterAction.Drop || act == FilterAction.Pass))
                        Action.SelectedIndex = (byte)act;
                    break;
                }

            int j = 0;
            while((txt = tr.ReadLine()) != null)
                if(txt.Length != 0 && txt[0] != ';' && txt.Contains("filter=")) {
                    int row = RulesList.Rows.Add();
                    RulesList[0, row].Value = last_rule_number++;
                    RulesList[2, row].Tag = string.Empty;

                    FilterType t = (FilterType)Byte.Parse(txt.Substring(txt.LastIndexOf('=') + 1));

                    while(tr.Peek() == ';')
                        tr.ReadLine();

                    switch(t) {
                        case FilterType.IP4: {
                                IP4FilterItem fd = new IP4FilterItem(0);
                                fd.ConvertFromString(tr);
                                InitRulesParameters(t, fd, row);
                                RulesList[4, row].Tag = j;
                            } break;
                        case FilterType.TCP:
                        case FilterType.UDP:
                        case FilterType.Speed: {
                                if(t == FilterType.Speed)
                                    t = FilterType.TCP;
                                TCPUDPFilterItem fd = new TCPUDPFilterItem(t, 0);
                                fd.ConvertFromString(tr);
                                InitRulesParameters(t, fd, row);
                                RulesList[4, row].Tag = j;
                            } break;
                        case FilterType.ICQUIN: {
                                ICQUINFilterItem fd = new ICQUINFilterItem(0);
                                fd.ConvertFromString(tr);
                                InitRulesParameters(t, fd, row);
                                RulesList[4, row].Tag = j;
                            } break;
                        case FilterType.ICMP: {
                                ICMPFilterItem fd = new ICMPFilterItem(0);
                                fd.ConvertFromString(tr);
                                InitRulesParameters(t, fd, row);
                                RulesList[4, row].Tag = j;
                            } break;
                        case FilterType.Content: {
                                ASCIITextFilterItem fd = new ASCIITextFilterItem(0);
                                fd.ConvertFromString(tr);
                                InitRulesParameters(t, fd, row);
                                RulesList[4, row].Tag = j;
                            } break;
                        default:
                            return false;
                    }
                    j++;
                }
            return true;
        }
        #endregion

        #region black list functions
        /// <summary>
        /// Black list image: version byte 1, an int32 count, then count items of BlackListItem.Size
        /// bytes each. A null array gives the five-byte image of an empty list.
        /// </summary>
        internal byte[] BlackListToByteArray(BlackListItem[] itm) {
            int size;
            if(itm != null)
                size = itm.Length;
            else
                size = 0;
            byte[] res = new byte[BlackListItem.Size * size + 4 + 1];
            res[0] = 1;
            int pos = 1;
            Int32ToArray(res, ref pos, size);
            if(itm != null)
                foreach(BlackListItem bli in itm)
                    bli.ToByteArray(res, ref pos);
            return res;
        }
        /// <summary>
        /// Reads that layout from pos and advances pos; returns null when the version byte is not
        /// 1.
        /// </summary>
        internal BlackListItem[] ByteArrayToBlackList(byte[] res, ref int pos) {
            if(res[pos++] != 1)
                return null;
            int rec = ArrayToInt32(res, ref pos);
            BlackListItem[] itm = new BlackListItem[rec];
            for(int i = 0; i < rec; i++) {
                itm[i] = new BlackListItem(null, null, null);
                itm[i].FromByteArray(res, ref pos);
            }
            return itm;
        }
        #endregion
        #endregion

        #region addition and initialization common functions

        /// <summary>
        /// True when a service with this name exists; a stopped service is started first. Any
        /// exception, such as a missing service or a failed start, gives false. Start returns
        /// without waiting for the service to reach Running.
        /// </summary>
        private static bool CheckDriver(string DriverName) {
            ServiceController ctrl = null;
            try {
                ctrl = new ServiceController(DriverName);
                if(ctrl.Status == ServiceControllerStatus.Stopped)
                    ctrl.Start();
                return true;
            } catch { return false; } finally {
                if(ctrl != null) {
                    try { ctrl.Close(); } catch { }
                }
            }
        }

        /// <summary>
        /// Fills a row's visible cells from a rule and stores its size, its description and the
        /// rule object itself. The cell writes run with block_cellvaluechanged set so
        /// CellValueChanged doesn't treat them as edits. Column 0 is not touched, so the row's id
        /// is unaffected.
        /// </summary>
        private void InitRulesParameters(FilterType ft, object filterdata, int row) {
            FilterHeaderClass fhc = filterdata as FilterHeaderClass;
            try {
                block_cellvaluechanged = true;
                RulesList[1, row].Value = fhc.head.active;
                RulesList[2, row].Value = fhc.head.log;
                RulesList[3, row].Value = fhc.head.type.ToString();
                RulesList[4, row].Value = fhc.head.name;
                RulesList[5, row].Value = new FilterActionItem(fhc.head.equal_action);
                RulesList[6, row].Value = new FilterActionItem(fhc.head.notequal_action);
                RulesList[7, row].Value = new FilterDirectionItem(fhc.head.direction);
                RulesList[8, row].Value = fhc.head.index;
            } finally { block_cellvaluechanged = false; }

            // Not yet part of the applied filter; callers that know the position overwrite this.
            RulesList[4, row].Tag = -1;
            RulesList[5, row].Tag = 0;
            string tmp = string.Empty;
            int rule_size = 0;
            // Builds the text shown in RuleInfo. A port or protocol of 0, an ICMP type or code of
            // -1, and a null UIN or text all show as Any. Unknown compare values fall back to " =
            // ".
            switch(ft) {
                case FilterType.IP4: {
                        IP4FilterItem rule = (IP4FilterItem)filterdata;
                        rule_size = rule.Size;
                        tmp = rule.addr.GetDescription();
                        tmp += "; Protocol" + (rule.prot_equal == FilterValue.Equal ? " = " : " <> ") + (rule.prot == 0 ? "Any" : rule.prot.ToString());
                        if(rule.head.mirrored)
                            tmp += "; Mirrored";
                    }
                    break;
                case FilterType.TCP:
                case FilterType.UDP: {
                        TCPUDPFilterItem rule = (TCPUDPFilterItem)filterdata;
                        rule_size = rule.Size;
                        tmp = rule.addr.GetDescription();
                        string cpr;
                        switch(rule.sp_equal) {
                            case FilterValue.Equal: cpr = " = "; break;
                            case FilterValue.NotEqual: cpr = " <> "; break;
                            case FilterValue.GEqual: cpr = " >= "; break;
                            case FilterValue.LEqual: cpr = " <= "; break;
                            default: cpr = " = "; break;
                        }
                        tmp += "; Source port" + cpr + (rule.s_port == 0 ? "Any" : rule.s_port.ToString()) + (rule.port_mode == FilterMode.And ? " AND " : " OR ");
                        switch(rule.dp_equal) {
                            case FilterValue.Equal: cpr = " = "; break;
                            case FilterValue.NotEqual: cpr = " <> "; break;
                            case FilterValue.GEqual: cpr = " >= "; break;
                            case FilterValue.LEqual: cpr = " <= "; break;
                            default: cpr = " = "; break;
                        }
                        tmp += "Destination port" + cpr + (rule.d_port == 0 ? "Any" : rule.d_port.ToString());
                        // Connection flags and the speed limit appear only for TCP; a speed of 0
                        // reads as unlimited.
                        if(ft == FilterType.TCP) {
                            tmp += "; Connection initiation = " + rule.tcp_con_init.ToString();
                            tmp += "; FIN = " + rule.tcp_fin_flag.ToString();
                            tmp += "; RST = " + rule.tcp_rst_flag.ToString();
                            tmp += "; PSH = " + rule.tcp_psh_flag.ToString();
                            tmp += "; Speed limit = " + (rule.speed == 0 ? "unlimited" : (rule.speed.ToString() + " Kb/s"));
                        }
                        if(rule.head.mirrored)
                            tmp += "; Mirrored";
                    }
                    break;
                case FilterType.ICQUIN: {
                        ICQUINFilterItem rule = (ICQUINFilterItem)filterdata;
                        rule_size = rule.Size;
                        tmp = rule.addr.GetDescription();
                        tmp += "; UIN" + (rule.uin_equal == FilterValue.Equal ? " = " : " <> ") + (rule.uin == null ? "Any" : rule.uin);
                        if(rule.head.mirrored)
                            tmp += "; Mirrored";
                    }
                    break;
                case FilterType.ICMP: {
                        ICMPFilterItem rule = (ICMPFilterItem)filterdata;
                        rule_size = rule.Size;
                        tmp = rule.addr.GetDescription();
                        tmp += "; Type" + (rule.type_equal == FilterValue.Equal ? " = " : " <> ") + (rule.type == -1 ? " Any" : rule.type.ToString()) + (rule.type_and_code_mode == FilterMode.And ? " AND " : " OR ");
                        tmp += "Code" + (rule.code_equal == FilterValue.Equal ? " = " : " <> ") + (rule.code == -1 ? " Any" : rule.code.ToString());
                        if(rule.head.mirrored)
                            tmp += "; Mirrored";
                    }
                    break;
                case FilterType.Content: {
                        ASCIITextFilterItem rule = (ASCIITextFilterItem)filterdata;
                        rule_size = rule.Size;
                        tmp = rule.addr.GetDescription();
                        string cpr;
                        switch(rule.sp_equal) {
                            case FilterValue.Equal: cpr = " = "; break;
                            case FilterValue.NotEqual: cpr = " <> "; break;
                            case FilterValue.GEqual: cpr = " >= "; break;
                            case FilterValue.LEqual: cpr = " <= "; break;
                            default: cpr = " = "; break;
                        }
                        tmp += "; Source port" + cpr + (rule.s_port == 0 ? "Any" : rule.s_port.ToString()) + (rule.port_mode == FilterMode.And ? " AND " : " OR ");
                        switch(rule.dp_equal) {
                            case FilterValue.Equal: cpr = " = "; break;
                            case FilterValue.NotEqual: cpr = " <> "; break;
                            case FilterValue.GEqual: cpr = " >= "; break;
                            case FilterValue.LEqual: cpr = " <= "; break;
                            default: cpr = " = "; break;
                        }
                        tmp += "Destination port" + cpr + (rule.d_port == 0 ? "Any" : rule.d_port.ToString());
                        tmp += "; Protocol" + (rule.prot_equal == FilterValue.Equal ? " = " : " <> ") + (rule.prot == 0 ? "Any" : rule.prot.ToString());
                        tmp += "; Text" + (rule.ascii_equal == FilterValue.Equal ? " = " : " <> ") + (rule.ascii_string == null ? "Any" : rule.ascii_string);
                        if(rule.head.mirrored)
                            tmp += "; Mirrored";

                    }
                    break;
                default:
                    tmp = "Unknown";
                    break;
            }

            // The size feeds the total in FilterToByteArray(), RulesList_SelectionChanged shows
            // the description, and Row.Tag holds the rule object every other handler reads.
            RulesList[5, row].Tag = rule_size;
            RulesList[6, row].Tag = tmp;
            RulesList.Rows[row].Tag = filterdata;
        }
        /// <summary>
        /// Appends a row for a new rule at the end of the list, with the next number and marked
        /// changed. Numbering first gives the row its stable id through CellValueChanged while
        /// Row.Tag is still null, so that handler stops before treating it as an edit.
        /// </summary>
        internal void AddNewItem(FilterType ft, object data) {
            try {
                ListChanged = true;

                int row = RulesList.Rows.Add();
                RulesList[0, row].Value = last_rule_number++;
                RulesList[2, row].Tag = string.Empty;

                UpdateRuleStatus(row);
                InitRulesParameters(ft, data, row);
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error (ANI)", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// -1 tells the dialog there is no existing row; on OK its result is appended.
        /// </summary>
        private void AddIP4_Clicked(object sender, EventArgs e) {
            try {
                IP4Filter fltr = new IP4Filter(null, this, -1);
                if(fltr.ShowDialog() == DialogResult.OK)
                    AddNewItem(FilterType.IP4, fltr.ip4f);
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// false selects TCP mode of the shared TCP/UDP dialog; AddUDP_Clicked passes true.
        /// </summary>
        private void AddTCP_Clicked(object sender, EventArgs e) {
            try {
                TCPUDPFilter fltr = new TCPUDPFilter(null, false, this, -1);
                if(fltr.ShowDialog() == DialogResult.OK)
                    AddNewItem(FilterType.TCP, fltr.tuf);
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private void AddUDP_Clicked(object sender, EventArgs e) {
            try {
                TCPUDPFilter fltr = new TCPUDPFilter(null, true, this, -1);
                if(fltr.ShowDialog() == DialogResult.OK)
                    AddNewItem(FilterType.UDP, fltr.tuf);
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private void AddICQUIN_Clicked(object sender, EventArgs e) {
            try {
                ICQUINFilter fltr = new ICQUINFilter(null, this, -1);
                if(fltr.ShowDialog() == DialogResult.OK)
                    AddNewItem(FilterType.ICQUIN, fltr.iuf);
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private void AddICMP_Clicked(object sender, EventArgs e) {
            try {
                ICMPFilter fltr = new ICMPFilter(null, this, -1);
                if(fltr.ShowDialog() == DialogResult.OK)
                    AddNewItem(FilterType.ICMP, fltr.icmpf);
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private void AddContent_Clicked(object sender, EventArgs e) {
            try {
                ContentFilter fltr = new ContentFilter(null, this, -1);
                if(fltr.ShowDialog() == DialogResult.OK)
                    AddNewItem(FilterType.Content, fltr.atf);
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region edit, copy, apply

        /// <summary>
        /// Opens the dialog for the selected rule's type, passing the rule and its row index. On OK
        /// the dialog's rule object replaces the old one in the same row, so the row keeps its
        /// number and stable id and jumps to it still resolve.
        /// </summary>
        private void Edit_Clicked(object sender, EventArgs e) {
            try {
                if(RulesList.SelectedCells.Count != 1)
                    return;
                object flr = RulesList.SelectedCells[0].OwningRow.Tag;
                FilterHeaderClass fhc = flr as FilterHeaderClass;
                object res = null;

                switch(fhc.head.type) {
                    case FilterType.IP4:
                        IP4FilterItem ip4i = (IP4FilterItem)flr;
                        IP4Filter ip4f = new IP4Filter(ip4i, this, RulesList.SelectedCells[0].OwningRow.Index);
                        if(ip4f.ShowDialog() == DialogResult.OK)
                            res = ip4f.ip4f;
                        break;
                    case FilterType.TCP:
                        TCPUDPFilterItem tcpi = (TCPUDPFilterItem)flr;
                        TCPUDPFilter tcpf = new TCPUDPFilter(tcpi, false, this, RulesList.SelectedCells[0].OwningRow.Index);
                        if(tcpf.ShowDialog() == DialogResult.OK)
                            res = tcpf.tuf;
                        break;
                    case FilterType.UDP:
                        TCPUDPFilterItem udpi = (TCPUDPFilterItem)flr;
                        TCPUDPFilter udpf = new TCPUDPFilter(udpi, true, this, RulesList.SelectedCells[0].OwningRow.Index);
                        if(udpf.ShowDialog() == DialogResult.OK)
                            res = udpf.tuf;
                        break;
                    case FilterType.ICQUIN:
                        ICQUINFilterItem iquini = (ICQUINFilterItem)flr;
                        ICQUINFilter iquinf = new ICQUINFilter(iquini, this, RulesList.SelectedCells[0].OwningRow.Index);
                        if(iquinf.ShowDialog() == DialogResult.OK)
                            res = iquinf.iuf;
                        break;
                    case FilterType.ICMP:
                        ICMPFilterItem icmpi = (ICMPFilterItem)flr;
                        ICMPFilter icmpf = new ICMPFilter(icmpi, this, RulesList.SelectedCells[0].OwningRow.Index);
                        if(icmpf.ShowDialog() == DialogResult.OK)
                            res = icmpf.icmpf;
                        break;
                    case FilterType.Content:
                        ASCIITextFilterItem ati = (ASCIITextFilterItem)flr;
                        ContentFilter atf = new ContentFilter(ati, this, RulesList.SelectedCells[0].OwningRow.Index);
                        if(atf.ShowDialog() == DialogResult.OK)
                            res = atf.atf;
                        break;
                }
                if(res != null) {
                    int row = RulesList.SelectedCells[0].RowIndex;
                    RulesList[2, row].Tag = string.Empty;
                    UpdateRuleStatus(row);
                    FilterHeaderClass r = res as FilterHeaderClass;
                    // Active and log are edited in the grid, so they carry over from the old rule
                    // to the new one.
                    r.head.active = fhc.head.active;
                    r.head.log = fhc.head.log;

                    InitRulesParameters(r.head.type, res, row);

                    // Refresh the info pane for the edited rule.
                    RulesList_SelectionChanged(null, null);
                    ListChanged = true;
                }
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Appends a copy of the selected rule as a new row with its own number and id; the
        /// selected rule stays as it is.
        /// </summary>
        private void RulesList_Copy(object sender, EventArgs e) {
            try {
                if(RulesList.SelectedCells.Count != 1)
                    return;
                FilterHeaderClass flr = (RulesList.SelectedCells[0].OwningRow.Tag as FilterHeaderClass);
                flr = flr.Copy();
                AddNewItem(flr.head.type, flr);
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error (RLC)", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Builds the reverse-direction rule: source and destination addresses swap with their
        /// compares, ports swap with theirs, and In and Out swap. InAndOut is unchanged.
        /// </summary>
        private void RulesList_MirroredCopy(object sender, EventArgs e) {
            // Works on a copy, so the selected rule is left untouched; the result is appended like
            // a plain copy.
            try {
                if(RulesList.SelectedCells.Count != 1)
                    return;
                FilterHeaderClass flr = (RulesList.SelectedCells[0].OwningRow.Tag as FilterHeaderClass);
                flr = flr.Copy();
                // TCP, UDP and Content rules also swap ports and port compares; IP4, ICQUIN and
                // ICMP rules swap only addresses.
                switch(flr.head.type) {
                    case FilterType.IP4: {
                            IP4FilterItem ip4 = flr as IP4FilterItem;
                            // The values are saved first because SetSource overwrites the ones
                            // that SetDestination needs.
                            string sa = ip4.addr.s_addr;
                            string sm = ip4.addr.s_mask;
                            string da = ip4.addr.d_addr;
                            string dm = ip4.addr.d_mask;
                            FilterValue se = ip4.addr.s_equal;
                            FilterValue de = ip4.addr.d_equal;
                            FilterDirection dir;
                            switch(ip4.head.direction) {
                                case FilterDirection.In:
                                    dir = FilterDirection.Out;
                                    break;
                                case FilterDirection.Out:
                                    dir = FilterDirection.In;
                                    break;
                                default:
                                    dir = FilterDirection.InAndOut;
                                    break;
                            }
                            ip4.addr.SetSource(da, dm);
                            ip4.addr.SetDestination(sa, sm);
                            ip4.addr.s_equal = de;
                            ip4.addr.d_equal = se;
                            ip4.head.direction = dir;
                        }
                        break;
                    case FilterType.TCP:
                    case FilterType.UDP: {
                            TCPUDPFilterItem tuf = flr as TCPUDPFilterItem;
                            string sa = tuf.addr.s_addr;
                            string sm = tuf.addr.s_mask;
                            string da = tuf.addr.d_addr;
                            string dm = tuf.addr.d_mask;
                            FilterValue se = tuf.addr.s_equal;
                            FilterValue de = tuf.addr.d_equal;
                            int sp = tuf.s_port;
                            int dp = tuf.d_port;
                            FilterValue spe = tuf.sp_equal;
                            FilterValue dpe = tuf.dp_equal;
                            FilterDirection dir;
                            switch(tuf.head.direction) {
                                case FilterDirection.In:
                                    dir = FilterDirection.Out;
                                    break;
                                case FilterDirection.Out:
                                    dir = FilterDirection.In;
                                    break;
                                default:
                                    dir = FilterDirection.InAndOut;
                                    break;
                            }
                            tuf.addr.SetSource(da, dm);
                            tuf.addr.SetDestination(sa, sm);
                            tuf.addr.s_equal = de;
                            tuf.addr.d_equal = se;
                            tuf.s_port = dp;
                            tuf.d_port = sp;
                            tuf.sp_equal = dpe;
                            tuf.dp_equal = spe;
                            tuf.head.direction = dir;
                        }
                        break;
                    case FilterType.Content: {
                            ASCIITextFilterItem atf = flr as ASCIITextFilterItem;
                            string sa = atf.addr.s_addr;
                            string sm = atf.addr.s_mask;
                            string da = atf.addr.d_addr;
                            string dm = atf.addr.d_mask;
                            FilterValue se = atf.addr.s_equal;
                            FilterValue de = atf.addr.d_equal;
                            int sp = atf.s_port;
                            int dp = atf.d_port;
                            FilterValue spe = atf.sp_equal;
                            FilterValue dpe = atf.dp_equal;
                            FilterDirection dir;
                            switch(atf.head.direction) {
                                case FilterDirection.In:
                                    dir = FilterDirection.Out;
                                    break;
                                case FilterDirection.Out:
                                    dir = FilterDirection.In;
                                    break;
                                default:
                                    dir = FilterDirection.InAndOut;
                                    break;
                            }
                            atf.addr.SetSource(da, dm);
                            atf.addr.SetDestination(sa, sm);
                            atf.addr.s_equal = de;
                            atf.addr.d_equal = se;
                            atf.s_port = dp;
                            atf.d_port = sp;
                            atf.sp_equal = dpe;
                            atf.dp_equal = spe;
                            atf.head.direction = dir;
                        }
                        break;
                    case FilterType.ICQUIN: {
                            ICQUINFilterItem iquin = flr as ICQUINFilterItem;
                            string sa = iquin.addr.s_addr;
                            string sm = iquin.addr.s_mask;
                            string da = iquin.addr.d_addr;
                            string dm = iquin.addr.d_mask;
                            FilterValue se = iquin.addr.s_equal;
                            FilterValue de = iquin.addr.d_equal;
                            FilterDirection dir;
                            switch(iquin.head.direction) {
                                case FilterDirection.In:
                                    dir = FilterDirection.Out;
                                    break;
                                case FilterDirection.Out:
                                    dir = FilterDirection.In;
                                    break;
                                default:
                                    dir = FilterDirection.InAndOut;
                                    break;
                            }
                            iquin.addr.SetSource(da, dm);
                            iquin.addr.SetDestination(sa, sm);
                            iquin.addr.s_equal = de;
                            iquin.addr.d_equal = se;
                            iquin.head.direction = dir;
                        }
                        break;
                    case FilterType.ICMP: {
                            ICMPFilterItem icmp = flr as ICMPFilterItem;
                            string sa = icmp.addr.s_addr;
                            string sm = icmp.addr.s_mask;
                            string da = icmp.addr.d_addr;
                            string dm = icmp.addr.d_mask;
                            FilterValue se = icmp.addr.s_equal;
                            FilterValue de = icmp.addr.d_equal;
                            FilterDirection dir;
                            switch(icmp.head.direction) {
                                case FilterDirection.In:
                                    dir = FilterDirection.Out;
                                    break;
                                case FilterDirection.Out:
                                    dir = FilterDirection.In;
                                    break;
                                default:
                                    dir = FilterDirection.InAndOut;
                                    break;
                            }
                            icmp.addr.SetSource(da, dm);
                            icmp.addr.SetDestination(sa, sm);
                            icmp.addr.s_equal = de;
                            icmp.addr.d_equal = se;
                            icmp.head.direction = dir;
                        }
                        break;
                    // Rules of any other type are appended unchanged.
                    default:
                        break;
                }
                AddNewItem(flr.head.type, flr);
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error (RLMC)", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Stores the image as FilterSize and FilterData under the driver's key, creating the key
        /// if needed, and only then asks the driver to apply it. A failed write or a nonzero driver
        /// error throws; the registry keeps the new image even if the apply fails.
        /// </summary>
        private void ApplyRulesChanges(byte[] res) {
            string path = GetRegistryPath();
            if(path == null)
                throw new Exception("Can't get registry path");
            
            RegistryKey key = Registry.LocalMachine.CreateSubKey(path);
            if(key == null)
                throw new Exception("Can't create registry key");
            else {
                try {
                    key.SetValue("FilterSize", res.Length);
                    key.SetValue("FilterData", res);
                } catch {
                    key.Close();
                    throw;
                }
                key.Close();
            }

            int i;
            if((i = ApplyFilter()) != 0)
                throw new Exception("Can't apply filter settings: " + i.ToString());
        }
        /// <summary>
        /// Pushes the grid to the driver. sender is null when this is called after a driver
        /// install: the block-all warning then offers only OK, and the index prompt is skipped.
        /// After success the current adapters become the saved baseline and every row's markers are
        /// cleared.
        /// </summary>
        private void ApplyChanges_Click(object sender, EventArgs e) {
            try {
                
                if(!DriverOpened)
                    throw new Exception("Driver is not opened");
                
                bool all_pass;
                bool fixindex_required = false;

                if(RulesList.Rows.Count == 0)
                    all_pass = true;
                else {
                    all_pass = true;
                    foreach(DataGridViewRow k in RulesList.Rows) {
                        FilterHeaderClass hdr = k.Tag as FilterHeaderClass;
                        // An index fix is suggested when a rule's index matches no current adapter
                        // but is known in the saved baseline, which FixIndexes_LinkClicked could
                        // map.
                        if(!fixindex_required)
                            if(!adapter_info.ContainsKey(hdr.head.index))
                                if(index_diff != null)
                                    if(index_diff.ContainsKey(hdr.head.index))
                                        fixindex_required = true;

                        // If no active rule can pass traffic and the default action is Drop,
                        // everything is blocked.
                        if(hdr.head.active)
                            if(hdr.head.equal_action == FilterAction.Pass || hdr.head.notequal_action == FilterAction.Pass)
                                all_pass = false;
                    }
                }

                if(all_pass)
                    if((FilterAction)Action.SelectedIndex == FilterAction.Drop)
                        if(MessageBox.Show("With current settings all traffic will be blocked!", "Warning", sender == null ? MessageBoxButtons.OK : MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                            return;

                if(fixindex_required)
                    if(sender != null)
                        if(MessageBox.Show("It is recommended to fix indexes of network interfaces before applying current settings. Indexes can not be fixed after applying current settings. Do you wish to continue?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                            return;

                byte[] tmp = FilterToByteArray();
                if(tmp == null)
                    return;

                ApplyRulesChanges(tmp);
                // This replaces the baseline, which is why the warning says indexes can't be fixed
                // afterwards.
                SaveAdaptersInfo();

                ListChanged = false;
                foreach(DataGridViewRow row in RulesList.Rows) {
                    row.Cells[2].Tag = null;
                    row.Cells[3].Tag = null;
                    // Row order now matches the applied filter, so the row index is the position
                    // the statistics request uses.
                    row.Cells[4].Tag = row.Index;
                    UpdateRuleStatus(row.Index);
                }
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error (ACC)", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        /// <summary>
        /// Discards grid edits by reloading the image stored in the driver's key; with no stored
        /// image the list is emptied. Rows load unmarked, and each row's statistics position is set
        /// to its row index.
        /// </summary>
        private void CancelChanges_Click(object sender, EventArgs e) {
            try {
                byte[] res = GetCurrentFilterSettings();

                if(res == null) {
                    RulesList.Rows.Clear();
                    last_rule_number = 1;
                    ListChanged = false;
                    return;
                }
                FilterAction gaction;
                int name_size, filter_size;
                FilterHeaderClass[] flist = ByteArrayToFilter(res, out gaction, out name_size, out filter_size);

                if(flist == null) {
                    MessageBox.Show("Can't load filter", "Error (CCC1)", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                ArrayToFilter(flist, false, false, gaction);
                // Reset after loading, because ArrayToFilter's setting of Action.SelectedIndex
                // marks the list changed.
                ListChanged = false;

                foreach(DataGridViewRow row in RulesList.Rows) {
                    row.Cells[2].Tag = null;
                    row.Cells[3].Tag = null;
                    row.Cells[4].Tag = row.Index;
                    UpdateRuleStatus(row.Index);
                }
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error (CCC2)", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Stores the black list image under the driver's key and asks the driver to apply it. With
        /// show_error the failure is shown and false is returned; without it the exception is
        /// rethrown to the caller.
        /// </summary>
        private bool SaveBlackList(BlackListItem[] itm, bool show_error) {
            try {
                byte[] res = BlackListToByteArray(itm);

                string path = GetRegistryPath();
                if(path == null)
                    throw new Exception("Can't get registry path");

                RegistryKey key = Registry.LocalMachine.CreateSubKey(path);
                if(key == null)
                    throw new Exception("Can't create registry key");
                else {
                    try {
                        if(res != null) {
                            key.SetValue("BlackListSize", res.Length);
                            key.SetValue("BlackListData", res);
                        } else {
                            key.SetValue("BlackListSize", 0);
                            key.SetValue("BlackListData", new byte[0]);
                        }
                    } catch {
                        key.Close();
                        throw;
                    }
                    key.Close();
                }

                int i;
                if((i = ApplyBlackList()) != 0)
                    throw new Exception("Can't apply black list: " + i.ToString());

                return true;
            } catch(Exception ex) {
                if(show_error)
                    MessageBox.Show(ex.Message, "Error (SBL)", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    throw;
            }
            return false;
        }

        /// <summary>
        /// Shows the black list dialog seeded from the stored list. In export-only mode, OK returns
        /// true without saving. Otherwise the dialog reopens until the edited list saves, and
        /// Cancel returns false.
        /// </summary>
        private bool ShowBlackList(bool export_only) {
            byte[] res = GetCurrentBlackList();

            BlackListItem[] itm = null;
            if(res != null) {
                int pos = 0;
                itm = ByteArrayToBlackList(res, ref pos);
                if(itm == null) {
                    MessageBox.Show("Can't load black list", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            IPFilter.BlackList lst = new IPFilter.BlackList(itm, export_only, DriverOpened);
            do {
                if(lst.ShowDialog(this) == DialogResult.Cancel)
                    return false;
                if(export_only)
                    return true;
            } while(!SaveBlackList(lst.result, true));
            return true;
        }

        private void BlackList_Click(object sender, EventArgs e) {
            try {
                ShowBlackList(false);
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The link handlers forward with the link as sender, so ApplyChanges_Click keeps its
        /// interactive prompts.
        /// </summary>
        private void ApplyChanges_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) { ApplyChanges_Click(sender, null); }
        private void CancelChanges_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) { CancelChanges_Click(sender, null); }
        private void BlackListBtn_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) { BlackList_Click(sender, null); }
        /// <summary>
        /// Moves each rule's index to where its interface is now: old index to saved name through
        /// index_diff, then name to current index through index_current. Changed rows are marked
        /// and counted, and the list is flagged changed only when something moved. Without a
        /// baseline nothing happens.
        /// </summary>
        private void FixIndexes_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            try {
                if(index_diff == null)
                    return;
                int cnt = 0;

                foreach(DataGridViewRow k in RulesList.Rows) {
                    if(k.Tag != null) {
                        FilterHeaderClass hdr = k.Tag as FilterHeaderClass;
                        if(index_diff.ContainsKey(hdr.head.index)) {
                            string nm = index_diff[hdr.head.index];
                            if(nm != null) {
                                nm = nm.ToLower();
                                if(index_current.ContainsKey(nm)) {
                                    uint idx = index_current[nm];
                                    if(idx != hdr.head.index) {
                                        hdr.head.index = idx;
                                        k.Cells[8].Value = idx;
                                        k.Cells[2].Tag = string.Empty;
                                        UpdateRuleStatus(k.Index);
                                        cnt++;
                                    }
                                }
                            }
                        }
                    }
                }
                if(cnt > 0) {
                    ListChanged = true;
                    MessageBox.Show(cnt.ToString() + " index(es) changed");
                }
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #region menu functions
        /// <summary>
        /// Registers the driver file from the program folder that matches PROCESSOR_ARCHITECTURE;
        /// only x86 and AMD64 are accepted. It then opens the driver and applies the current grid.
        /// </summary>
        private void MenuInstallDriver_Click(object sender, EventArgs e) {
            try {
                if(DriverInstalled)
                    throw new Exception("Driver is installed");

                string arch = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
                string DriverPath;
                if(arch != null) {
                    if(arch == "x86")
                        DriverPath = prog_path + "IPFilter_x86.sys";
                    else if(arch == "AMD64")
                        DriverPath = prog_path + "IPFilter_x64.sys";
                    else
                        throw new Exception("Unknown processor architecture");
                } else
                    throw new Exception("Unknown processor architecture");

                if(!File.Exists(DriverPath))
                    throw new Exception("Can't find " + DriverPath);

                int i;
                if((i = Driver.RegisterDriver("IPFilter", "Driver for IPFilter", DriverPath, true)) != 0) {
                    MessageBox.Show("Can't install driver: " + i.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                DriverInstalled = true;

                if(!drv.Open("IPFilter")) {
                    MessageBox.Show("Can't open driver: " + Marshal.GetLastWin32Error(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    DriverOpened = false;
                    return;
                }

                DriverOpened = true;

                MessageBox.Show("Driver installed!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // A null sender applies without the Cancel choice and without the index prompt.
                ApplyChanges_Click(null, null);
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error (MIDC)", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Offers to export the stored rules and then the black list before removing the driver.
        /// goto case moves from a Yes answer on to the next question. A failed export shows an
        /// error and stops without uninstalling, and Cancel at any step stops.
        /// </summary>
        private void MenuUninstallDriver_Click(object sender, EventArgs e) {
            try {
                // With unapplied edits in the list, the question says the export is of the active
                // driver settings, since GetCurrentFilterSettings reads the registry, not the
                // grid.
                switch(MessageBox.Show("After removal of the driver all filter settings will be lost. Do you want to export" + (ListChanged ? " CURRENT ACTIVE (NOT IN THE LIST) " : " ") + "filter settings?", "Warning", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)) {
                    case DialogResult.Yes:
                        byte[] res;
                        try {
                            res = GetCurrentFilterSettings();
                            if(!ExportSettings(res))
                                return;
                            goto case DialogResult.No;
                        } catch(Exception ex) {
                            MessageBox.Show(ex.Message, "Error (MUDC1)", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        break;
                    case DialogResult.Cancel:
                        return;
                    case DialogResult.No:
                        switch(MessageBox.Show("Do you want to export black-list?", "Warning", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)) {
                            case DialogResult.Yes:
                                try {
                                    if(!ShowBlackList(true))
                                        return;
                                    goto case DialogResult.No;
                                } catch(Exception ex) {
                                    MessageBox.Show(ex.Message, "Error (MUDC2)", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                                break;
                            case DialogResult.Cancel:
                                return;
                            case DialogResult.No:
                                DriverOpened = false;
                                drv.Close();
                                int i;
                                if((i = Driver.UnregisterDriver("IPFilter")) != 0) {
                                    MessageBox.Show("Can't uninstall driver: " + i.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return;
                                }
                                DriverInstalled = false;
                                ListChanged = true;
                                // With the driver gone every rule counts as unapplied, so all rows
                                // are marked changed and Apply stays enabled.
                                foreach(DataGridViewRow row in RulesList.Rows) {
                                    row.Cells[2].Tag = string.Empty;
                                    row.Cells[3].Tag = null;
                                    row.Cells[4].Tag = row.Index;
                                    UpdateRuleStatus(row.Index);
                                }

                                MessageBox.Show("Driver uninstalled!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                break;
                        }
                        break;
                }
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error (MUDC3)", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void MenuStartFilter_Click(object sender, EventArgs e) {
            try {
                if(!DriverOpened)
                    throw new Exception("Driver is not opened");
                
                int i;
                if((i = StartFilter()) != 0)
                    MessageBox.Show("Can't start filter: " + i.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                // The status panel is refreshed whether or not the request succeeded.
                UpdateFilterStatus();
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error (MSFC1)", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void MenuStopFilter_Click(object sender, EventArgs e) {
            try {
                if(!DriverOpened)
                    throw new Exception("Driver is not opened");
                
                int i;
                if((i = StopFilter()) != 0)
                    MessageBox.Show("Can't stop filter: " + i.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                UpdateFilterStatus();
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error (MSFC2)", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reads a file written by ExportSettings and returns its data once the leading MD5
        /// matches. A file shorter than 18 bytes (16 for the hash plus at least the version and
        /// action bytes) or one with a mismatched hash throws.
        /// </summary>
        internal byte[] LoadFromFile(string name) {
            using(FileStream fs = new FileStream(name, FileMode.Open)) {
                MD5CryptoServiceProvider prov = new MD5CryptoServiceProvider();
                if(fs.Length < 18)
                    throw new Exception("File is corrupted");
                byte[] hash_file = new byte[16];
                byte[] buf = new byte[fs.Length - 16];
                fs.Read(hash_file, 0, hash_file.Length);
                fs.Read(buf, 0, buf.Length);
                byte[] computed_hash = prov.ComputeHash(buf);
                for(int i = 0; i < computed_hash.Length; i++)
                    if(hash_file[i] != computed_hash[i])
                        throw new Exception("File is corrupted");
                return buf;
            }
        }
        /// <summary>
        /// Loads a binary image and puts its rules into the grid, replacing or appending. Imported
        /// rows are marked changed and the list is flagged for applying.
        /// </summary>
        private void ImportSettings(bool append) {
            openFileDialog1.Filter = "Extended IPFilter files (*.eif)|*.eif|All files|*.*";
            if(openFileDialog1.ShowDialog() != DialogResult.OK)
                return;

            byte[] buf = LoadFromFile(openFileDialog1.FileName);

            FilterAction gaction;
            int name_size, filter_size;
            FilterHeaderClass[] flist = ByteArrayToFilter(buf, out gaction, out name_size, out filter_size);

            if(flist == null) {
                MessageBox.Show("Can't load filter", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            ArrayToFilter(flist, true, append, gaction);

            ListChanged = true;
        }

        /// <summary>
        /// Same as ImportSettings for the UTF-16 text form.
        /// </summary>
        private void ImportTextSettings(bool append) {
            openFileDialog1.Filter = "Extended IPFilter text files (*.txt)|*.txt|All files|*.*";
            if(openFileDialog1.ShowDialog() != DialogResult.OK)
                return;
            using(TextReader tr = new StreamReader(openFileDialog1.FileName, Encoding.Unicode)) {
                FilterAction gaction;
                int name_size, filter_size;
                FilterHeaderClass[] flist = TextArrayToFilter(tr, out gaction, out name_size, out filter_size);
                if(flist == null) {
                    MessageBox.Show("Can't load filter", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                ArrayToFilter(flist, true, append, gaction);
            }
            ListChanged = true;
        }

        private void MenuImport_Click(object sender, EventArgs e) {
            try {
                ImportSettings(false);
                RulesList.ClearSelection();
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void MenuAppendFrom_Click(object sender, EventArgs e) {
            try {
                ImportSettings(true);
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Exports the grid as it stands, not the image stored for the driver.
        /// </summary>
        private void MenuExport_Click(object sender, EventArgs e) {
            try {
                byte[] res = FilterToByteArray();

                ExportSettings(res);
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private void MenuImportText_Click(object sender, EventArgs e) {
            try {
                ImportTextSettings(false);
                RulesList.ClearSelection();
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void MenuAppendText_Click(object sender, EventArgs e) {
            try {
                ImportTextSettings(true);
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Written in UTF-16 so the text import reads it back.
        /// </summary>
        private void MenuExportText_Click(object sender, EventArgs e) {
            try {
                saveFileDialog1.Filter = "Extended IPFilter text files (*.txt)|*.txt|All files|*.*";
                if(saveFileDialog1.ShowDialog() != DialogResult.OK)
                    return;
                using(TextWriter tw = new StreamWriter(saveFileDialog1.FileName, false, Encoding.Unicode)) {
                    FilterToText(tw);
                }
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void MenuClose_Click(object sender, EventArgs e) { Close(); }
        private void MenuAbout_Click(object sender, EventArgs e) {
            try {
                About frm = new About();
                frm.ShowDialog();
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the single IP monitor window, or focuses it when ipmon already holds one.
        /// </summary>
        private void MenuIPMonitor_Click(object sender, EventArgs e) {
            try {
                if(!DriverOpened)
                    throw new Exception("Driver is not opened");
                // The lock on the IPMonitor type object serializes access to ipmon with any other
                // code that takes the same lock.
                lock(typeof(IPMonitor)) {
                    if(ipmon == null) {
                        ipmon = new IPMonitor(this);
                        ipmon.Show();
                    } else
                        ipmon.Focus();
                }
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void MenuFirewallConfig_Click(object sender, EventArgs e) {
            try {
                IPFilter.FirewallConfig frm = new IPFilter.FirewallConfig(this);
                frm.ShowDialog(this);
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        #region register driver

        /// <summary>
        /// Asks the driver for its registry path as UTF-16 and returns it relative to HKLM by
        /// dropping everything up to the third backslash. Returns null on a failed request, an
        /// empty reply, or a reply that fills the whole 8 KB buffer and so may be cut short.
        /// </summary>
        private static string GetRegistryPath() {
            byte[] res = new byte[8192];
            long size = drv.ReadIo(GET_REGISTRY_PATH, res, (uint)res.Length);
            if(size == -1)
                return null;

            if(size == res.Length)
                return null;

            if(size > 0) {
                string str = Encoding.Unicode.GetString(res, 0, (int)size);
                int pos = 0;
                // Example: "\Registry\Machine\X\Y" has backslashes at 0, 9 and 17, so pos ends at
                // 18 and the result is "X\Y".
                for(int i = 0; i < 3; i++) {
                    pos = str.IndexOf('\\', pos) + 1;
                    if(pos < 0)
                        return null;
                }
                return str.Substring(pos);
            }

            return null;
        }

        #endregion

        #region driver IOCTLS

        /// <summary>
        /// A write-only request returns -1 on failure, and the Win32 error code is returned then; 0
        /// means success. The three helpers below follow the same pattern.
        /// </summary>
        private static int ApplyFilter() {
            if(drv.WriteIo(APPLY_FILTER, null, 0) == -1)
                return Marshal.GetLastWin32Error();
            return 0;
        }
        private static int ApplyBlackList() {
            if(drv.WriteIo(APPLY_BLACKLIST, null, 0) == -1)
                return Marshal.GetLastWin32Error();
            return 0;
        }
        private static int StartFilter() {
            if(drv.WriteIo(START_FILTER, null, 0) == -1)
                return Marshal.GetLastWin32Error();
            return 0;
        }
        private static int StopFilter() {
            if(drv.WriteIo(STOP_FILTER, null, 0) == -1)
                return Marshal.GetLastWin32Error();
            return 0;
        }
        /// <summary>
        /// -1 on a failed request; otherwise the driver's 32-bit state, where UpdateFilterStatus
        /// reads 0 as stopped.
        /// </summary>
        private static int FilterStatus() {
            byte[] res = new byte[4];
            if(drv.ReadIo(FILTER_STATUS, res, (uint)res.Length) == -1)
                return -1;
            return BitConverter.ToInt32(res, 0);
        }
        /// <summary>
        /// Sends the rule position as eight bytes and reads stat.Length 64-bit counters back.
        /// Returns 0 when data came back, the Win32 error on failure, and 1 when the reply was
        /// empty. A short reply leaves the remaining counters zero, because the buffer is new.
        /// </summary>
        private static int GetFilterStatistics(ulong fn, ulong[] stat) {
            byte[] inp = BitConverter.GetBytes(fn);
            byte[] res = new byte[stat.Length * 8];
            long size = drv.RawIo(FILTER_STAT, inp, (uint)inp.Length, res, (uint)res.Length);
            if(size == -1)
                return Marshal.GetLastWin32Error();
            if(size > 0) {
                for(int i = 0; i < stat.Length; i++)
                    stat[i] = BitConverter.ToUInt64(res, i * 8);
                return 0;
            }
            return 1;
        }
        /// <summary>
        /// Same reply layout, but no rule position is sent.
        /// </summary>
        private static int GetFilterStatisticsWOF(ulong[] stat) {
            byte[] res = new byte[stat.Length * 8];
            long size = drv.ReadIo(FILTER_STAT, res, (uint)res.Length);
            if(size == -1)
                return Marshal.GetLastWin32Error();
            if(size > 0) {
                for(int i = 0; i < stat.Length; i++)
                    stat[i] = BitConverter.ToUInt64(res, i * 8);
                return 0;
            }
            return 1;
        }
        /// <summary>
        /// Same exchange with the black list request code, for an entry number given by the caller.
        /// </summary>
        internal static int GetBlackListStatistics(ulong fn, ulong[] stat) {
            byte[] inp = BitConverter.GetBytes(fn);
            byte[] res = new byte[stat.Length * 8];
            long size = drv.RawIo(BLACKLIST_STAT, inp, (uint)inp.Length, res, (uint)res.Length);
            if(size == -1)
                return Marshal.GetLastWin32Error();
            if(size > 0) {
                for(int i = 0; i < stat.Length; i++)
                    stat[i] = BitConverter.ToUInt64(res, i * 8);
                return 0;
            }
            return 1;
        }

        #endregion

        /// <summary>
        /// Cache key for one connection: both addresses, both ports, and whether it was parsed as
        /// TCP. Equality and the hash use all five, so the same addresses under TCP and UDP are
        /// separate entries.
        /// </summary>
        private class AddrStr {
            public IPAddress sa;
            public IPAddress da;
            public int sp;
            public int dp;
            public bool tcp;
            public override bool Equals(object obj) {
                AddrStr a = obj as AddrStr;
                if(a == null)
                    return false;
                return (sa.Equals(a.sa) && da.Equals(a.da) && sp == a.sp && dp == a.dp && tcp == a.tcp);
            }
            public override int GetHashCode() {
                return sa.GetHashCode() ^ da.GetHashCode() ^ sp.GetHashCode() ^ dp.GetHashCode() ^ tcp.GetHashCode();
            }
        }

        /// <summary>
        /// Cached lookup result for one connection, with the time it was last used; equality
        /// follows its address key.
        /// </summary>
        private class ProcessInfoStr {
            public string name;
            public DateTime last_update;
            public AddrStr addr;
            public override bool Equals(object obj) {
                ProcessInfoStr a = obj as ProcessInfoStr;
                if(a == null)
                    return false;
                return (addr.Equals(a.addr));
            }
            public override int GetHashCode() {
                return addr.GetHashCode();
            }
        }

        /// <summary>
        /// Only GetProcessInfo, called from the polling thread, touches this cache, so no lock is
        /// taken.
        /// </summary>
        static Dictionary<AddrStr, ProcessInfoStr> last_process_info = new Dictionary<AddrStr, ProcessInfoStr>();
        static DateTime last_process_info_cleanup = DateTime.Now;

        static ApplicationInfoByAddress info_by_address = new ApplicationInfoByAddress();

        /// <summary>
        /// Turns a log description into " | pid | process (path, title)" for the connection it
        /// names, or into an empty string. Results are reused for 5 seconds after their last use,
        /// and entries idle for more than 300 seconds are swept. Any parsing or lookup error gives
        /// an empty string.
        /// </summary>
        private static string GetProcessInfo(string description) {
            try {
                DateTime now = DateTime.Now;
                TimeSpan ts = now - last_process_info_cleanup;
                // Once 300 seconds have passed since last_process_info_cleanup, entries unused for
                // over 300 seconds are removed. The keys are gathered first, because a dictionary
                // can't be changed while it is enumerated.
                if(ts.TotalSeconds > 300) {
                    List<AddrStr> rem_list = new List<AddrStr>();
                    foreach(KeyValuePair<AddrStr, ProcessInfoStr> a in last_process_info) {
                        ts = now - a.Value.last_update;
                        if(ts.TotalSeconds > 300)
                            rem_list.Add(a.Key);
                    }
                    foreach(AddrStr a in rem_list)
                        last_process_info.Remove(a);
                }
                bool tcp = false;

                // Three prefixes are recognised, each five characters long: "TCP: " ending at ";
                // ", "UDP: " ending at " (", and a third, checked last and treated as TCP, ending
                // at " - ".
                int ind = description.IndexOf("TCP: ");
                int ind_end_s = -1;
                if(ind < 0) {
                    ind = description.IndexOf("UDP: ");
                    if(ind < 0) {
                        ind = description.IndexOf("ICQ: ");
                        if(ind >= 0) {
                            tcp = true;
                            ind_end_s = description.IndexOf(" - ", ind);
                        }
                    } else {
                        tcp = false;
                        ind_end_s = description.IndexOf(" (", ind);
                    }
                } else {
                    tcp = true;
                    ind_end_s = description.IndexOf("; ", ind);
                }
                if(ind >= 0 && ind_end_s > ind) {
                    // Skip the five prefix characters.
                    string addresses = description.Substring( ind + 5, ind_end_s - ind - 5);
                    int ind_arr = addresses.IndexOf(" -> ");
                    if(ind_arr >= 0) {
                        AddrStr addr = new AddrStr();
                        addr.sp = addresses.IndexOf(':');
                        addr.dp = addresses.IndexOf(':', ind_arr+4);
                        if(IPAddress.TryParse(addresses.Substring( 0, addr.sp),out addr.sa) 
                            && IPAddress.TryParse(addresses.Substring( ind_arr+4, addr.dp - ind_arr - 4),out addr.da)
                            && Int32.TryParse(addresses.Substring( addr.sp + 1, ind_arr - addr.sp - 1),out addr.sp)
                            && Int32.TryParse(addresses.Substring( addr.dp+1),out addr.dp)) {
                            string ret = string.Empty;

                            addr.tcp = tcp;

                            ProcessInfoStr pname = null;
                            if(last_process_info.TryGetValue(addr,out pname)) {
                                // A hit used within the last 5 seconds is returned and its time
                                // refreshed; an older hit is looked up again and updated in place.
                                if((now - pname.last_update).TotalSeconds < 5) {
                                    pname.last_update = now;
                                    return pname.name;
                                }
                            }

                            long PID;
                            if (tcp)
                                PID = info_by_address.GetApplicationInfoTCP(addr.sa, (uint)addr.sp, addr.da, (uint)addr.dp);
                            else
                                PID = info_by_address.GetApplicationInfoUDP(addr.sa, (uint)addr.sp, addr.da, (uint)addr.dp);

                            // Only a non-negative id is looked up as a process.
                            if (PID >= 0) {
                                Process pr = null;
                                try {
                                    pr = Process.GetProcessById((int)PID);
                                    string processPath = null;
                                    string processTitle = null;
                                    // Reading the path or window title can fail for some
                                    // processes, so each is tried on its own and left out when
                                    // empty.
                                    try { processPath = pr.MainModule.FileName; } catch { }
                                    try { processTitle = pr.MainWindowTitle; } catch { }
                                    ret = " | " + PID + " | " + pr.ProcessName + (string.IsNullOrEmpty(processPath) ? "" : " (" + processPath + (string.IsNullOrEmpty(processTitle) ? "" : ", " + processTitle) + ")");
                                } catch { } finally {
                                    if(pr != null)
                                        pr.Dispose();
                                }
                            }

                            // Empty results are cached too, so repeated misses within 5 seconds
                            // skip the lookup.
                            if(pname == null) {
                                pname = new ProcessInfoStr();
                                pname.name = ret;
                                pname.last_update = now;
                                pname.addr = addr;
                                last_process_info.Add(addr,pname);
                            } else {
                                pname.name = ret;
                                pname.last_update = now;
                            }
                            return ret;
                        }
                    }
                }
            } catch { }
            return string.Empty;
        }

        /// <summary>
        /// One polling pass: copies every waiting packet record into the ring buffer, then writes
        /// every waiting log record to log_pass.txt or log_drop.txt according to its pass byte. The
        /// files are opened only when a log record arrives, are appended in UTF-16 in the current
        /// directory, and are closed at the end of the pass. A file that can't be opened loses its
        /// lines.
        /// </summary>
        private static void GetLogAndPacket() {
            while(drv.ReadIo(GET_NEXT_PACKET, packet_res, (uint)packet_res.Length) > 0) {
                #region packet
                // This lock pairs with the one in GetPacket.
                lock(packets) {
                    for(int i = 0; i < 8; i++) {
                        packets[cur_pos] = BitConverter.ToUInt32(packet_res, i * 4);
                        cur_pos++;
                    }
                    // Records are eight uints and the length is a multiple of eight, so this check
                    // after a whole record hits the exact end.
                    if(cur_pos == packets.Length)
                        cur_pos = 0;
                }
                #endregion
            }

            StreamWriter pass = null, drop = null;
            try {
                while(drv.ReadIo(GET_NEXT_LOG, log_res, (uint)log_res.Length) > 0) {
                    #region logging
                    if(pass == null)
                        try {
                            pass = new StreamWriter("log_pass.txt", true, Encoding.Unicode);
                        } catch { pass = null; }
                    if(drop == null)
                        try {
                            drop = new StreamWriter("log_drop.txt", true, Encoding.Unicode);
                        } catch { drop = null; }

                    // The name is UTF-16 up to the first 0x0000 pair, at most 256 bytes.
                    int pos = 0;
                    for(; pos < 256; pos+=2)
                        if(log_res[pos] == 0 && log_res[pos+1] == 0)
                            break;

                    String name = Encoding.Unicode.GetString(log_res, 0, pos);

                    // The description starts after the pass byte at offset 256 and runs to its
                    // first zero byte, at most 256 bytes, decoded with the system ANSI code page.
                    pos = 256 + 1;

                    for(; pos < 256 + 1 + 256; pos++)
                        if(log_res[pos] == 0)
                            break;

                    String desc = Encoding.Default.GetString(log_res, 256 + 1, pos - (256 + 1));

                    string appinfo = GetProcessInfo(desc);

                    // A non-zero pass byte sends the line to the pass log, zero to the drop log.
                    if(log_res[256] != 0) {
                        if(pass != null)
                            pass.WriteLine(String.Format("{0}   {1} - {2}{3}", DateTime.Now, name, desc, appinfo));
                    } else {
                        if(drop != null)
                            drop.WriteLine(String.Format("{0}   {1} - {2}{3}", DateTime.Now, name, desc, appinfo));
                    }
                    #endregion
                }
            } finally {
              if(pass != null)
                  pass.Close();
              if(drop != null)
                  drop.Close();
            }
        }

        /// <summary>
        /// Copies the oldest unread record into packet_info and returns 1, or returns 0 when the
        /// reader has caught up with the writer. packet_info must hold at least eight uints.
        /// </summary>
        internal static int GetPacket(uint[] packet_info) {
            lock(packets) {
                if(app_cur_pos != cur_pos) {
                    Array.Copy(packets, app_cur_pos, packet_info, 0, 8);
                    app_cur_pos += 8;
                    if(app_cur_pos >= packets.Length)
                        app_cur_pos = 0;
                    return 1;
                }
            }
            return 0;
        }

        #region internal methods

        #region update & save settings to regedit

        /// <summary>
        /// Re-assigns the action cells of rules that have a jump, so the grid re-formats their "#n"
        /// text after renumbering. Outside a blocked update, each assignment also raises
        /// CellValueChanged, which marks the row changed. A jump id of 0 means no jump, since row
        /// ids start at 1.
        /// </summary>
        private void RulesListUpdateJump() {
            for(int i = 0; i < RulesList.Rows.Count; i++) {
                FilterHeaderClass fhc = RulesList.Rows[i].Tag as FilterHeaderClass;
                if(fhc.head.equal_jump_id != 0)
                    RulesList[5, i].Value = new FilterActionItem(FilterAction.Jump);
                if(fhc.head.notequal_jump_id != 0)
                    RulesList[6, i].Value = new FilterActionItem(FilterAction.Jump);
            }
        }
        /// <summary>
        /// Turns stored values into display text. Jump actions show as "#n" from rule_id_2_num, or
        /// "..." when the target is gone. Rule numbers carry "*" when changed and "^" when moved,
        /// and index UInt32.MaxValue shows as "Any". While a number or index cell is being edited,
        /// the first formatting shows the bare value, so the editor starts with text that parses
        /// back.
        /// </summary>
        private void RulesList_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e) {
            bool reset_tag = false;
            try {
                // Cell [1].Tag holds the column under edit, set in CellBeginEdit; the finally
                // clears it after one use.
                if(editing_cell)
                    if(RulesList[1, e.RowIndex].Tag is Int32)
                        if((int)RulesList[1, e.RowIndex].Tag == e.ColumnIndex)
                            reset_tag = true;

                if(e.ColumnIndex == 5) {
                    FilterActionItem fai = e.Value as FilterActionItem;
                    if(fai.action == FilterAction.Jump) {
                        FilterHeaderClass fhc = RulesList.Rows[e.RowIndex].Tag as FilterHeaderClass;
                        if(rule_id_2_num.ContainsKey(fhc.head.equal_jump_id))
                            e.Value = "#" + rule_id_2_num[fhc.head.equal_jump_id];
                        else
                            e.Value = "...";
                    } else
                        e.Value = fai.action.ToString();
                    e.FormattingApplied = true;
                } else
                    if(e.ColumnIndex == 6) {
                        FilterActionItem fai = e.Value as FilterActionItem;
                        if(fai.action == FilterAction.Jump) {
                            FilterHeaderClass fhc = RulesList.Rows[e.RowIndex].Tag as FilterHeaderClass;
                            if(rule_id_2_num.ContainsKey(fhc.head.notequal_jump_id))
                                e.Value = "#" + rule_id_2_num[fhc.head.notequal_jump_id];
                            else
                                e.Value = "...";
                        } else
                            e.Value = fai.action.ToString();
                        e.FormattingApplied = true;
                    } else
                        if(e.ColumnIndex == 0) {
                            // Example: rule 4, edited and moved, shows as "4*^".
                            uint idx = (uint)e.Value;
                            if(reset_tag)
                                e.Value = idx.ToString();
                            else {
                                bool is_changed = RulesList[2, e.RowIndex].Tag != null;
                                bool is_moved = RulesList[3, e.RowIndex].Tag != null;
                                e.Value = idx.ToString() + (is_changed ? "*" : "") + (is_moved ? "^" : "");
                            }
                            e.FormattingApplied = true;
                        } else
                            if(e.ColumnIndex == 8) {
                                uint idx = (uint)e.Value;
                                e.Value = idx == UInt32.MaxValue ? (reset_tag ? String.Empty : "Any") : idx.ToString();
                                e.FormattingApplied = true;
                            }
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            } finally {
                if(reset_tag) // cleanup tag
                    RulesList[1, e.RowIndex].Tag = null;
            }
        }
        
        /// <summary>
        /// An empty number or 0 keeps the editor open; any other text goes on to CellParsing.
        /// </summary>
        private void RulesList_CellValidating(object sender, DataGridViewCellValidatingEventArgs e) {
            try {
                if(e.ColumnIndex == 0) { //check number
                    if(string.IsNullOrEmpty(e.FormattedValue as string)) {
                        e.Cancel = true;
                        return;
                    }
                    uint new_number;
                    if(UInt32.TryParse(e.FormattedValue as string, out new_number))
                        if(new_number == 0) {
                            e.Cancel = true;
                            return;
                        }
                }
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Converts edited text back into cell values. Numbers at or past last_rule_number are
        /// clamped to the highest existing number and remembered in cell [0].Tag, which later
        /// parses of the same edit reuse. Combo cells take the selected item object, and an empty
        /// index becomes UInt32.MaxValue, meaning Any.
        /// </summary>
        private void RulesList_CellParsing(object sender, DataGridViewCellParsingEventArgs e) {
            try {
                e.ParsingApplied = false;

                if(e.ColumnIndex == 0) {
                    if(!(e.Value is string))
                        return;
                    if(RulesList[0, e.RowIndex].Tag != null) {
                        e.Value = RulesList[0, e.RowIndex].Tag;
                        e.ParsingApplied = true;
                        return;
                    }
                    uint new_number;
                    if(UInt32.TryParse(e.Value as string, out new_number))
                        if(new_number >= last_rule_number) {
                            e.Value = last_rule_number - 1;
                            RulesList[0, e.RowIndex].Tag = e.Value;
                            e.ParsingApplied = true;
                            return;
                        }
                }

                if(RulesList[e.ColumnIndex, e.RowIndex] is DataGridViewComboBoxCell) {
                    DataGridViewComboBoxEditingControl cb = RulesList.EditingControl as DataGridViewComboBoxEditingControl;
                    if(cb != null) {
                        e.Value = cb.SelectedItem;
                        e.ParsingApplied = true;
                        return;
                    }
                }

                if(e.ColumnIndex == 8)
                    if(String.IsNullOrEmpty(e.Value as string)) {
                        e.Value = UInt32.MaxValue;
                        e.ParsingApplied = true;
                        return;
                    }
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// True between CellBeginEdit and CellEndEdit; read by CellFormatting.
        /// </summary>
        private volatile bool editing_cell = false;
        /// <summary>
        /// Set while code fills cells, so CellValueChanged skips its edit handling; the row-id
        /// upkeep for column 0 still runs.
        /// </summary>
        private volatile bool block_cellvaluechanged = false;
        /// <summary>
        /// The rule's number before the current number edit, used in CellValueChanged to shift the
        /// other rules.
        /// </summary>
        private uint old_rules_number;

        /// <summary>
        /// Records which column is being edited and, for the number column, the old number; a value
        /// that is not a uint is recorded as 0. Cell [0].Tag is cleared so a clamp from an earlier
        /// edit isn't reused.
        /// </summary>
        private void RulesList_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e) {
            RulesList[1, e.RowIndex].Tag = e.ColumnIndex;
            editing_cell = true;
            if(e.ColumnIndex == 0) {
                object tmp = RulesList[0, e.RowIndex].Value;
                if(tmp == null)
                    old_rules_number = 0;
                else
                    if(tmp is UInt32)
                        old_rules_number = (uint)tmp;
                    else
                        old_rules_number = 0;

                RulesList[0, e.RowIndex].Tag = null;
            }
        }
        /// <summary>
        /// For the action columns, this finishes choosing a jump. With fewer than two rows, or when
        /// the jump dialog returns no target, the action becomes Drop; otherwise the chosen
        /// target's id is stored. Non-jump actions store jump id 0. The edit flags are reset for
        /// every column.
        /// </summary>
        private void RulesList_CellEndEdit(object sender, DataGridViewCellEventArgs e) {
            if(e.ColumnIndex == 5 || e.ColumnIndex == 6) {
                FilterActionItem fai = RulesList[e.ColumnIndex, e.RowIndex].Value as FilterActionItem;
                FilterHeaderClass fhc = RulesList.Rows[e.RowIndex].Tag as FilterHeaderClass;
                int jump_id = 0;
                if(fai.action == FilterAction.Jump) {
                    if(e.ColumnIndex == 5)
                        jump_id = fhc.head.equal_jump_id;
                    else
                        jump_id = fhc.head.notequal_jump_id;
                    if(RulesList.Rows.Count < 2)
                        RulesList[e.ColumnIndex, e.RowIndex].Value = fai = new FilterActionItem(FilterAction.Drop);
                    else {
                        IPFilter.JumpTo frm = new IPFilter.JumpTo(RulesList, e.RowIndex, jump_id);
                        frm.ShowDialog(this);
                        if(frm.res == null)
                            RulesList[e.ColumnIndex, e.RowIndex].Value = fai = new FilterActionItem(FilterAction.Drop);
                        else
                            jump_id = frm.res.id;
                    }
                }
                if(e.ColumnIndex == 5) {
                    fhc.head.equal_action = fai.action;
                    if(fai.action == FilterAction.Jump)
                        fhc.head.equal_jump_id = jump_id;
                    else
                        fhc.head.equal_jump_id = 0;
                } else {
                    fhc.head.notequal_action = fai.action;
                    if(fai.action == FilterAction.Jump)
                        fhc.head.notequal_jump_id = jump_id;
                    else
                        fhc.head.notequal_jump_id = 0;
                }
            }
            editing_cell = false;
            if(e.ColumnIndex == 0) {
                old_rules_number = 0;
                RulesList[0, e.RowIndex].Tag = null;
            }
        }
        /// <summary>
        /// Keeps the rule object in step with cell edits and handles renumbering. Any number
        /// change, blocked or not, first gives the row a stable id on its first number and updates
        /// rule_id_2_num. The rest runs only for rows with a rule and only when not blocked.
        /// </summary>
        private void RulesList_CellValueChanged(object sender, DataGridViewCellEventArgs e) {
            if(e.ColumnIndex == 0 && e.RowIndex >= 0) {
                uint id = (uint)RulesList[0, e.RowIndex].Value;
                if(RulesList[7, e.RowIndex].Tag == null) {
                    RulesList[7, e.RowIndex].Tag = unique_rule_id;
                    rule_id_2_num.Add(unique_rule_id, id);
                    unique_rule_id++;
                } else
                    rule_id_2_num[RulesList[7, e.RowIndex].Tag] = id;
            }
            if(block_cellvaluechanged)
                return;
            try {
                int row = e.RowIndex;
                if(row < 0)
                    return;

                if(RulesList.Rows[row].Tag == null)
                    return;

                FilterHeaderClass fhc = RulesList.Rows[row].Tag as FilterHeaderClass;

                switch(e.ColumnIndex) {
                    case 0:
                        // Moving a rule from old_rules_number to rl_num shifts the rules in
                        // between by one and marks them moved. Example with six rules: moving 2 to
                        // 5 turns 3, 4, 5 into 2, 3, 4, and moving 5 to 2 turns 2, 3, 4 into 3, 4,
                        // 5. These shifts are blocked as edits, but their number changes still
                        // update rule_id_2_num.
                        uint rl_num = (uint)RulesList[0, e.RowIndex].Value;
                        RulesList[3, e.RowIndex].Tag = string.Empty;
                        ListChanged = true;
                        try {
                            block_cellvaluechanged = true;
                            if(old_rules_number < rl_num) {
                                foreach(DataGridViewRow k in RulesList.Rows) {
                                    if(k.Index != e.RowIndex) {
                                        uint tmp = (uint)k.Cells[0].Value;
                                        if(tmp > old_rules_number && tmp <= rl_num) {
                                            k.Cells[3].Tag = string.Empty;
                                            k.Cells[0].Value = tmp - 1;
                                        }
                                    }
                                }
                            } else
                                foreach(DataGridViewRow k in RulesList.Rows) {
                                    if(k.Index != e.RowIndex) {
                                        uint tmp = (uint)k.Cells[0].Value;
                                        if(tmp < old_rules_number && tmp >= rl_num) {
                                            k.Cells[3].Tag = string.Empty;
                                            k.Cells[0].Value = tmp + 1;
                                        }
                                    }
                                }
                        } finally {
                            block_cellvaluechanged = false;
                        }
                        // Sorting brings row order back in line with the numbers, which
                        // FilterToByteArray() relies on.
                        RulesList.Sort(RulesList.Columns[0], ListSortDirection.Ascending);
                        RulesListUpdateJump();
                        return;
                    case 1:
                        fhc.head.active = (bool)RulesList[1, row].Value;
                        break;
                    case 2:
                        fhc.head.log = (bool)RulesList[2, row].Value;
                        break;
                    case 4:
                        fhc.head.name = RulesList[4, row].Value as string;
                        break;
                    case 5:
                        fhc.head.equal_action = (RulesList[5, row].Value as FilterActionItem).action;
                        break;
                    case 6:
                        fhc.head.notequal_action = (RulesList[6, row].Value as FilterActionItem).action;
                        break;
                    case 7:
                        fhc.head.direction = (RulesList[7, row].Value as FilterDirectionItem).direction;
                        break;
                    case 8:
                        fhc.head.index = (uint)RulesList[8, row].Value;
                        break;
                }
                // An edit in any other column marks the row changed.
                RulesList[2, e.RowIndex].Tag = string.Empty;
                ListChanged = true;
                UpdateRuleStatus(e.RowIndex);
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion
        #region rule list control

        /// <summary>
        /// Renumbers the rows 1..n in row order without marking them changed. rule_id_2_num follows
        /// through the unblocked part of CellValueChanged, and last_rule_number ends one past the
        /// last number.
        /// </summary>
        private void NumerateRulesList() {
            last_rule_number = 1;
            try {
                block_cellvaluechanged = true;
                for(int i = 0; i < RulesList.Rows.Count; i++) {
                    DataGridViewRow row = RulesList.Rows[i];
                    if(row.IsNewRow )
                        continue;
                    row.Cells[0].Value = last_rule_number++;
                }
                RulesListUpdateJump();
            } finally {
                block_cellvaluechanged = false;
            }
        }
        /// <summary>
        /// Deletes every row that has a selected cell, after a confirmation that names the rule
        /// when only one is affected. It drops the deleted rows' ids, so jumps to them show "..."
        /// and fail on apply, then renumbers.
        /// </summary>
        private void RulesList_Delete(object sender, EventArgs e) {
            try {
                if(RulesList.SelectedCells.Count == 0)
                    return;
                // Keyed by row index, so a row with several selected cells is taken once.
                Dictionary<int, DataGridViewRow> row_lst = new Dictionary<int, DataGridViewRow>();
                foreach(DataGridViewCell cl in RulesList.SelectedCells)
                    if(!row_lst.ContainsKey(cl.RowIndex))
                        row_lst.Add(cl.RowIndex, RulesList.Rows[cl.RowIndex]);
                if(row_lst.Count == 0)
                    return;
                if(row_lst.Count == 1) {
                    foreach(KeyValuePair<int, DataGridViewRow> k in row_lst) {
                        string name = k.Value.Cells[4].Value as string;
                        if(MessageBox.Show("Are you sure you want to delete rule #" + k.Value.Cells[0].Value + (name == null ? "?" : " '" + name + "'?"), "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                            return;
                    }
                } else
                    if(MessageBox.Show("Are you sure you want to delete selected rules?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                        return;
                ListChanged = true;
                foreach(KeyValuePair<int, DataGridViewRow> k in row_lst) {
                    if(k.Value.Cells[7].Tag != null)
                        rule_id_2_num.Remove(k.Value.Cells[7].Tag);
                    RulesList.Rows.Remove(k.Value);
                }
                NumerateRulesList();
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Sets the index chosen in the dialog on every row that has a selected cell and marks
        /// those rows changed.
        /// </summary>
        private void RulesList_ReplaceIndex(object sender, EventArgs e) {
            try {
                if(RulesList.SelectedCells.Count == 0)
                    return;
                Dictionary<int, DataGridViewRow> row_lst = new Dictionary<int, DataGridViewRow>();
                foreach(DataGridViewCell cl in RulesList.SelectedCells)
                    if(!row_lst.ContainsKey(cl.RowIndex))
                        row_lst.Add(cl.RowIndex, RulesList.Rows[cl.RowIndex]);
                if(row_lst.Count == 0)
                    return;

                IPFilter.ReplaceIndex frm = new IPFilter.ReplaceIndex();
                if(frm.ShowDialog(this) == DialogResult.Cancel)
                    return;

                ListChanged = true;
                foreach(KeyValuePair<int, DataGridViewRow> k in row_lst)
                    if(k.Value.Tag != null) {
                        FilterHeaderClass fhc = k.Value.Tag as FilterHeaderClass;
                        fhc.head.index = frm.new_index;
                        k.Value.Cells[8].Value = frm.new_index;
                        k.Value.Cells[2].Tag = string.Empty;
                        UpdateRuleStatus(k.Value.Index);
                    }

            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Removes all rows after confirmation; renumbering the empty grid resets last_rule_number
        /// to 1.
        /// </summary>
        public void ClearList(object sender, EventArgs e) {
            try {
                if(RulesList.Rows.Count == 0)
                    return;

                if(MessageBox.Show("Do you want to delete all rules?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                    return;

                ListChanged = true;

                RulesList.Rows.Clear();
                NumerateRulesList();
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Flips cell 0's selection twice: the selection ends as it was, but the cell is repainted,
        /// so CellFormatting redraws its markers.
        /// </summary>
        private void UpdateRuleStatus(int row) {
            RulesList[0, row].Selected = !RulesList[0, row].Selected;
            RulesList[0, row].Selected = !RulesList[0, row].Selected;
        }
        /// <summary>
        /// With exactly one cell selected, enables every row action and shows the row's description
        /// and adapter name. Otherwise it clears the pane, and only delete and replace-index stay
        /// enabled when anything is selected. An index missing from adapter_info shows "Invalid
        /// adapter".
        /// </summary>
        private void RulesList_SelectionChanged(object sender, EventArgs e) {
            try {
                if(RulesList.SelectedCells.Count != 1) {
                    RuleInfo.Clear();
                    Stat_Equal.Clear();
                    Stat_NotEqual.Clear();
                    AdapterName.Clear();
                    edit_mi.Enabled = false;
                    remove_mi.Enabled = RulesList.SelectedCells.Count != 0;
                    replace_mi.Enabled = RulesList.SelectedCells.Count != 0;
                    copy_mi.Enabled = false;
                    mcopy_mi.Enabled = false;
                } else {
                    DataGridViewRow row = RulesList.SelectedCells[0].OwningRow;
                    edit_mi.Enabled = true;
                    remove_mi.Enabled = true;
                    copy_mi.Enabled = true;
                    mcopy_mi.Enabled = true;
                    replace_mi.Enabled = true;
                    RuleInfo.Text = row.Cells[6].Tag as string;
                    if(row.Cells[8].Value is uint) {
                        string adapter;
                        uint aid = (uint)row.Cells[8].Value;
                        if(aid == UInt32.MaxValue)
                            AdapterName.Text = "Any adapter";
                        else
                            if(adapter_info.TryGetValue(aid, out adapter))
                                AdapterName.Text = adapter;
                            else
                                AdapterName.Text = "Invalid adapter";
                    } else
                        AdapterName.Text = "Invalid adapter";
                }
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void GetMask(string addr, TextBox tb) {
            if(tb.Text.Length > 0)
                return;
            IPAddress ipa;
            if(IPAddress.TryParse(addr, out ipa))
                if(ipa.AddressFamily == AddressFamily.InterNetwork) {
                    byte[] mask = new byte[] { 255, 255, 255, 255 };
                    byte[] ip = ipa.GetAddressBytes();
                    int i;
                    for(i = ip.Length - 1; i >= 0; i--) {
                        if(ip[i] != 0)
                            break;
                        mask[i] = 0;
                    }
                    tb.Text = string.Format("{0}.{1}.{2}.{3}", mask[0], mask[1], mask[2], mask[3]);
                }

        }
        private void RulesList_CellDoubleClick(object sender, DataGridViewCellEventArgs e) {
            try {
                if(e.ColumnIndex == 3)
                    Edit_Clicked(null, e);
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        /// <summary>
        /// Next number to hand out; it equals the rule count plus one while the numbers stay 1..n.
        /// </summary>
        private uint last_rule_number = 1;
        /// <summary>
        /// Statistics timer, started in MainForm_Load with one-second ticks.
        /// </summary>
        private System.Windows.Forms.Timer tmr = new System.Windows.Forms.Timer();
        #endregion

        #region Properties
        /// <summary>
        /// The setter updates the first status panel; clearing it also marks the driver closed and
        /// refreshes the filter state.
        /// </summary>
        private bool DriverInstalled {
            get {
                return driver_installed;
            }
            set {
                driver_installed = value;
                if(driver_installed) {
                    statusBar1.Panels[0].Text = "Driver status: installed";
                } else {
                    statusBar1.Panels[0].Text = "Driver status: uninstalled";
                    DriverOpened = false;
                    UpdateFilterStatus();
                }
            }
        }

        /// <summary>
        /// The setter updates the second status panel from both flags and refreshes the filter
        /// state when the driver is installed.
        /// </summary>
        private bool DriverOpened {
            get {
                return driver_opened;
            }
            set {
                driver_opened = value;
                if(!driver_installed)
                    statusBar1.Panels[1].Text = "Driver state: none";
                else
                    if(driver_opened) {
                        statusBar1.Panels[1].Text = "Driver state: opened";
                        UpdateFilterStatus();
                    } else {
                        statusBar1.Panels[1].Text = "Driver state: closed";
                        UpdateFilterStatus();
                    }
            }
        }
        /// <summary>
        /// Queries the driver for the third status panel only when it is open; a failed query shows
        /// "unknown" and a message box.
        /// </summary>
        private void UpdateFilterStatus() {
            try {
                if(!driver_opened) {
                    statusBar1.Panels[2].Text = "Filter state: none";
                } else {
                    int fc = FilterStatus();
                    if(fc == -1)
                        throw new Exception("Can't get filter status");
                    if(fc == 0)
                        statusBar1.Panels[2].Text = "Filter state: stopped";
                    else
                        statusBar1.Panels[2].Text = "Filter state: running";
                }
            } catch(Exception ex) {
                statusBar1.Panels[2].Text = "Filter state: unknown";
                MessageBox.Show(ex.Message, "Error (UFS)", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Unsaved-edit flag; setting it also enables or disables the Apply and Cancel links.
        /// </summary>
        private bool ListChanged {
            get {
                return changed;
            }
            set {
                changed = value;
                ApplyChanges.Enabled = value;
                CancelChanges.Enabled = value;
            }
        }
        #endregion

        #region Form functions

        /// <summary>
        /// Builds the context menu and combo lists and fixes the column value types the handlers
        /// cast to. It then loads the saved baseline before reading the current adapters, loads the
        /// stored rules when the driver is open, and starts the polling thread and the one-second
        /// timer.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e) {
            #region context menustrip
            RulesList.ContextMenuStrip = new ContextMenuStrip();
            RulesList.ContextMenuStrip.Items.Add(new ToolStripMenuItem("Add IP4 filter", null, new EventHandler(AddIP4_Clicked), Keys.F2));
            RulesList.ContextMenuStrip.Items.Add(new ToolStripMenuItem("Add TCP filter", null, new EventHandler(AddTCP_Clicked), Keys.F3));
            RulesList.ContextMenuStrip.Items.Add(new ToolStripMenuItem("Add UDP filter", null, new EventHandler(AddUDP_Clicked), Keys.F4));
            RulesList.ContextMenuStrip.Items.Add(new ToolStripMenuItem("Add ICQ UIN filter", null, new EventHandler(AddICQUIN_Clicked), Keys.F5));
            RulesList.ContextMenuStrip.Items.Add(new ToolStripMenuItem("Add ICMP filter", null, new EventHandler(AddICMP_Clicked), Keys.F6));
            RulesList.ContextMenuStrip.Items.Add(new ToolStripMenuItem("Add Content filter", null, new EventHandler(AddContent_Clicked), Keys.F7));

            edit_mi = new ToolStripMenuItem("Edit", null, new EventHandler(Edit_Clicked), Keys.Control | Keys.Enter);
            remove_mi = new ToolStripMenuItem("Delete", null, new EventHandler(RulesList_Delete), Keys.Control | Keys.Delete);
            copy_mi = new ToolStripMenuItem("Copy", null, new EventHandler(RulesList_Copy), Keys.Control | Keys.C);
            mcopy_mi = new ToolStripMenuItem("Mirrored copy", null, new EventHandler(RulesList_MirroredCopy), Keys.Control | Keys.M);
            replace_mi = new ToolStripMenuItem("Replace index", null, new EventHandler(RulesList_ReplaceIndex), Keys.Control | Keys.R);

            RulesList.ContextMenuStrip.Items.Add(edit_mi);
            RulesList.ContextMenuStrip.Items.Add(remove_mi);
            RulesList.ContextMenuStrip.Items.Add(copy_mi);
            RulesList.ContextMenuStrip.Items.Add(mcopy_mi);
            RulesList.ContextMenuStrip.Items.Add(replace_mi);
            RulesList.ContextMenuStrip.Items.Add(new ToolStripMenuItem("Clear list", null, new EventHandler(ClearList), Keys.Alt | Keys.Delete));

            edit_mi.Enabled = false;
            remove_mi.Enabled = false;
            copy_mi.Enabled = false;
            mcopy_mi.Enabled = false;
            replace_mi.Enabled = false;
            #endregion
            // Item objects shared by both action columns; the wrappers InitRulesParameters creates
            // match them through Equals.
            object[] btn = new object[] 
                    {new FilterActionItem(FilterAction.Drop),
                    new FilterActionItem(FilterAction.Pass),
                    new FilterActionItem(FilterAction.Next),
                    new FilterActionItem(FilterAction.Jump)};

            (RuleEqualActionColumn.CellTemplate as DataGridViewComboBoxCell).Items.AddRange(btn);
            (RuleNotEqualActionColumn.CellTemplate as DataGridViewComboBoxCell).Items.AddRange(btn);

            DataGridViewComboBoxCell cb = RuleDirectionColumn.CellTemplate as DataGridViewComboBoxCell;
            cb.Items.Add(new FilterDirectionItem(FilterDirection.InAndOut));
            cb.Items.Add(new FilterDirectionItem(FilterDirection.In));
            cb.Items.Add(new FilterDirectionItem(FilterDirection.Out));

            // The casts to uint, bool and the wrapper types in the cell handlers depend on these
            // value types.
            RulesList.Columns[0].ValueType = typeof(UInt32);
            RulesList.Columns[1].ValueType = typeof(Boolean);
            RulesList.Columns[2].ValueType = typeof(Boolean);
            RulesList.Columns[3].ValueType = typeof(string); // type of filter
            RulesList.Columns[4].ValueType = typeof(string); // name of filter
            RulesList.Columns[5].ValueType = typeof(FilterActionItem);
            RulesList.Columns[6].ValueType = typeof(FilterActionItem);
            RulesList.Columns[7].ValueType = typeof(FilterDirectionItem);
            RulesList.Columns[8].ValueType = typeof(UInt32);

            // This raises Action_SelectedIndexChanged, which is why ListChanged is reset further
            // down.
            Action.SelectedIndex = 0;

            #region get indexes of adapters
            try {
                // Read the baseline before GetAdaptersInfo refills the current maps.
                index_diff = GetIndexDifference();
                GetAdaptersInfo();
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "Error (MFL)", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            #endregion

            ListChanged = false;
            if(DriverOpened)
                CancelChanges_Click(null, null);

            // The polling thread is a static field, and a Thread can be started only once.
            DrvPollThread.Start();

            tmr.Tick += new EventHandler(tmr_Tick);
            tmr.Interval = 1000;
            tmr.Start();
        }

        /// <summary>
        /// Offers to export unapplied edits, except for the shutdown and task-manager close
        /// reasons; a cancelled or failed export keeps the window open. It then stops the polling
        /// loop and the timer and closes the driver handle.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e) {
            if(ListChanged)
                if(e.CloseReason != CloseReason.WindowsShutDown && e.CloseReason != CloseReason.TaskManagerClosing) {
                    switch(MessageBox.Show("Filter settings changed. Do you want to export filter settings?", "Warning", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)) {
                        case DialogResult.No: break;
                        case DialogResult.Yes:
                            try {
                                byte[] res = FilterToByteArray();
                                if(!ExportSettings(res)) {
                                    e.Cancel = true;
                                    return;
                                }
                            } catch(Exception ex) {
                                MessageBox.Show(ex.Message, "Error (MFFC)", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                e.Cancel = true;
                                return;
                            }
                            break;
                        case DialogResult.Cancel:
                            e.Cancel = true;
                            return;
                    }
                }
            // The polling thread exits at its next check of running; it is not joined.
            running = false;
            tmr.Stop();
            if(DriverOpened)
                drv.Close();
        }

        #endregion

        #region no comment
        /// <summary>
        /// Any change of the default action marks the list changed, including changes made from
        /// code.
        /// </summary>
        private void Action_SelectedIndexChanged(object sender, EventArgs e) {
            ListChanged = true;
        }

        #endregion

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing) {
            if(disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: creates the controls and menus and wires the grid, link and menu events
        /// to the handlers in this class. The nine grid columns are added in the order the
        /// index-based code relies on.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.Action = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.AdapterName = new System.Windows.Forms.TextBox();
            this.Stat_NotEqual = new System.Windows.Forms.TextBox();
            this.Stat_Equal = new System.Windows.Forms.TextBox();
            this.RuleInfo = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.menuItem16 = new System.Windows.Forms.MenuItem();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.menuItem20 = new System.Windows.Forms.MenuItem();
            this.menuItem17 = new System.Windows.Forms.MenuItem();
            this.menuItem18 = new System.Windows.Forms.MenuItem();
            this.menuItem19 = new System.Windows.Forms.MenuItem();
            this.menuItem11 = new System.Windows.Forms.MenuItem();
            this.menuItem10 = new System.Windows.Forms.MenuItem();
            this.menuItem14 = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuItem15 = new System.Windows.Forms.MenuItem();
            this.menuItem13 = new System.Windows.Forms.MenuItem();
            this.menuItem12 = new System.Windows.Forms.MenuItem();
            this.statusBar1 = new System.Windows.Forms.StatusBar();
            this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanel2 = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanel3 = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanel4 = new System.Windows.Forms.StatusBarPanel();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.Stat_BlackList = new System.Windows.Forms.TextBox();
            this.Stat_Total = new System.Windows.Forms.TextBox();
            this.Stat_NoRule = new System.Windows.Forms.TextBox();
            this.Stat_Dropped = new System.Windows.Forms.TextBox();
            this.Stat_Passed = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.RulesList = new System.Windows.Forms.DataGridView();
            this.RuleNumberColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.RuleActiveColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.RuleLogColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.RuleTypeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.RuleNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.RuleEqualActionColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.RuleNotEqualActionColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.RuleDirectionColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.RuleIndexColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.ApplyChanges = new System.Windows.Forms.LinkLabel();
            this.CancelChanges = new System.Windows.Forms.LinkLabel();
            this.BlackListBtn = new System.Windows.Forms.LinkLabel();
            this.FixIndexes = new System.Windows.Forms.LinkLabel();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel4)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.RulesList)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // Action
            // 
            this.Action.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.Action.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Action.Items.AddRange(new object[] {
            "Drop",
            "Pass"});
            this.Action.Location = new System.Drawing.Point(188, 3);
            this.Action.Name = "Action";
            this.Action.Size = new System.Drawing.Size(62, 21);
            this.Action.TabIndex = 4;
            this.Action.SelectedIndexChanged += new System.EventHandler(this.Action_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(109, 7);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(73, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Default action";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.AdapterName);
            this.groupBox1.Controls.Add(this.Stat_NotEqual);
            this.groupBox1.Controls.Add(this.Stat_Equal);
            this.groupBox1.Controls.Add(this.RuleInfo);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Location = new System.Drawing.Point(173, 289);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(546, 132);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Rule info";
            // 
            // AdapterName
            // 
            this.AdapterName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.AdapterName.Location = new System.Drawing.Point(64, 96);
            this.AdapterName.Name = "AdapterName";
            this.AdapterName.ReadOnly = true;
            this.AdapterName.Size = new System.Drawing.Size(476, 20);
            this.AdapterName.TabIndex = 4;
            this.AdapterName.TabStop = false;
            // 
            // Stat_NotEqual
            // 
            this.Stat_NotEqual.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.Stat_NotEqual.Location = new System.Drawing.Point(450, 56);
            this.Stat_NotEqual.Name = "Stat_NotEqual";
            this.Stat_NotEqual.ReadOnly = true;
            this.Stat_NotEqual.Size = new System.Drawing.Size(90, 20);
            this.Stat_NotEqual.TabIndex = 3;
            this.Stat_NotEqual.TabStop = false;
            // 
            // Stat_Equal
            // 
            this.Stat_Equal.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.Stat_Equal.Location = new System.Drawing.Point(450, 24);
            this.Stat_Equal.Name = "Stat_Equal";
            this.Stat_Equal.ReadOnly = true;
            this.Stat_Equal.Size = new System.Drawing.Size(90, 20);
            this.Stat_Equal.TabIndex = 2;
            this.Stat_Equal.TabStop = false;
            // 
            // RuleInfo
            // 
            this.RuleInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.RuleInfo.Location = new System.Drawing.Point(6, 24);
            this.RuleInfo.Multiline = true;
            this.RuleInfo.Name = "RuleInfo";
            this.RuleInfo.ReadOnly = true;
            this.RuleInfo.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.RuleInfo.Size = new System.Drawing.Size(380, 56);
            this.RuleInfo.TabIndex = 1;
            this.RuleInfo.TabStop = false;
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(6, 98);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(50, 16);
            this.label8.TabIndex = 6;
            this.label8.Text = "Adapter";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.Location = new System.Drawing.Point(386, 26);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 16);
            this.label2.TabIndex = 2;
            this.label2.Text = "Equal";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.Location = new System.Drawing.Point(386, 58);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(56, 16);
            this.label3.TabIndex = 4;
            this.label3.Text = "Not equal";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem7,
            this.menuItem14,
            this.menuItem13,
            this.menuItem12});
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 0;
            this.menuItem7.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem8,
            this.menuItem16,
            this.menuItem9,
            this.menuItem20,
            this.menuItem17,
            this.menuItem18,
            this.menuItem19,
            this.menuItem11,
            this.menuItem10});
            this.menuItem7.Text = "&File";
            // 
            // menuItem8
            // 
            this.menuItem8.Index = 0;
            this.menuItem8.Text = "&Import from...";
            this.menuItem8.Click += new System.EventHandler(this.MenuImport_Click);
            // 
            // menuItem16
            // 
            this.menuItem16.Index = 1;
            this.menuItem16.Text = "Append from...";
            this.menuItem16.Click += new System.EventHandler(this.MenuAppendFrom_Click);
            // 
            // menuItem9
            // 
            this.menuItem9.Index = 2;
            this.menuItem9.Text = "&Export to...";
            this.menuItem9.Click += new System.EventHandler(this.MenuExport_Click);
            // 
            // menuItem20
            // 
            this.menuItem20.Index = 3;
            this.menuItem20.Text = "-";
            // 
            // menuItem17
            // 
            this.menuItem17.Index = 4;
            this.menuItem17.Text = "Import from text...";
            this.menuItem17.Click += new System.EventHandler(this.MenuImportText_Click);
            // 
            // menuItem18
            // 
            this.menuItem18.Index = 5;
            this.menuItem18.Text = "Append from text...";
            this.menuItem18.Click += new System.EventHandler(this.MenuAppendText_Click);
            // 
            // menuItem19
            // 
            this.menuItem19.Index = 6;
            this.menuItem19.Text = "Export to text...";
            this.menuItem19.Click += new System.EventHandler(this.MenuExportText_Click);
            // 
            // menuItem11
            // 
            this.menuItem11.Index = 7;
            this.menuItem11.Text = "-";
            // 
            // menuItem10
            // 
            this.menuItem10.Index = 8;
            this.menuItem10.Shortcut = System.Windows.Forms.Shortcut.AltF4;
            this.menuItem10.Text = "E&xit";
            this.menuItem10.Click += new System.EventHandler(this.MenuClose_Click);
            // 
            // menuItem14
            // 
            this.menuItem14.Index = 1;
            this.menuItem14.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1,
            this.menuItem4,
            this.menuItem15});
            this.menuItem14.Text = "&Configuration";
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 0;
            this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem2,
            this.menuItem3});
            this.menuItem1.Text = "&Driver";
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 0;
            this.menuItem2.Text = "&Install";
            this.menuItem2.Click += new System.EventHandler(this.MenuInstallDriver_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 1;
            this.menuItem3.Text = "&Uninstall";
            this.menuItem3.Click += new System.EventHandler(this.MenuUninstallDriver_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 1;
            this.menuItem4.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem5,
            this.menuItem6});
            this.menuItem4.Text = "F&ilter";
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 0;
            this.menuItem5.Text = "&Start";
            this.menuItem5.Click += new System.EventHandler(this.MenuStartFilter_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 1;
            this.menuItem6.Text = "S&top";
            this.menuItem6.Click += new System.EventHandler(this.MenuStopFilter_Click);
            // 
            // menuItem15
            // 
            this.menuItem15.Index = 2;
            this.menuItem15.Text = "&Firewall configuration wizard";
            this.menuItem15.Click += new System.EventHandler(this.MenuFirewallConfig_Click);
            // 
            // menuItem13
            // 
            this.menuItem13.Index = 2;
            this.menuItem13.Text = "IP &Monitor";
            this.menuItem13.Click += new System.EventHandler(this.MenuIPMonitor_Click);
            // 
            // menuItem12
            // 
            this.menuItem12.Index = 3;
            this.menuItem12.Text = "&About";
            this.menuItem12.Click += new System.EventHandler(this.MenuAbout_Click);
            // 
            // statusBar1
            // 
            this.statusBar1.Location = new System.Drawing.Point(0, 460);
            this.statusBar1.Name = "statusBar1";
            this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.statusBarPanel1,
            this.statusBarPanel2,
            this.statusBarPanel3,
            this.statusBarPanel4});
            this.statusBar1.ShowPanels = true;
            this.statusBar1.Size = new System.Drawing.Size(725, 22);
            this.statusBar1.SizingGrip = false;
            this.statusBar1.TabIndex = 10;
            // 
            // statusBarPanel1
            // 
            this.statusBarPanel1.Name = "statusBarPanel1";
            this.statusBarPanel1.Width = 150;
            // 
            // statusBarPanel2
            // 
            this.statusBarPanel2.Name = "statusBarPanel2";
            this.statusBarPanel2.Width = 150;
            // 
            // statusBarPanel3
            // 
            this.statusBarPanel3.Name = "statusBarPanel3";
            this.statusBarPanel3.Width = 150;
            // 
            // statusBarPanel4
            // 
            this.statusBarPanel4.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            this.statusBarPanel4.Name = "statusBarPanel4";
            this.statusBarPanel4.Width = 275;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.DefaultExt = "eif";
            this.openFileDialog1.Filter = "Extended IPFilter files (*.eif)|*.eif|All files|*.*";
            this.openFileDialog1.ShowReadOnly = true;
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "eif";
            this.saveFileDialog1.Filter = "Extended IPFilter files (*.eif)|*.eif|All files|*.*";
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.groupBox2.Controls.Add(this.Stat_BlackList);
            this.groupBox2.Controls.Add(this.Stat_Total);
            this.groupBox2.Controls.Add(this.Stat_NoRule);
            this.groupBox2.Controls.Add(this.Stat_Dropped);
            this.groupBox2.Controls.Add(this.Stat_Passed);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox2.Location = new System.Drawing.Point(6, 289);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(161, 163);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Statistics";
            // 
            // Stat_BlackList
            // 
            this.Stat_BlackList.Location = new System.Drawing.Point(72, 128);
            this.Stat_BlackList.Name = "Stat_BlackList";
            this.Stat_BlackList.ReadOnly = true;
            this.Stat_BlackList.Size = new System.Drawing.Size(83, 20);
            this.Stat_BlackList.TabIndex = 5;
            this.Stat_BlackList.TabStop = false;
            // 
            // Stat_Total
            // 
            this.Stat_Total.Location = new System.Drawing.Point(72, 102);
            this.Stat_Total.Name = "Stat_Total";
            this.Stat_Total.ReadOnly = true;
            this.Stat_Total.Size = new System.Drawing.Size(83, 20);
            this.Stat_Total.TabIndex = 4;
            this.Stat_Total.TabStop = false;
            // 
            // Stat_NoRule
            // 
            this.Stat_NoRule.Location = new System.Drawing.Point(72, 76);
            this.Stat_NoRule.Name = "Stat_NoRule";
            this.Stat_NoRule.ReadOnly = true;
            this.Stat_NoRule.Size = new System.Drawing.Size(83, 20);
            this.Stat_NoRule.TabIndex = 3;
            this.Stat_NoRule.TabStop = false;
            // 
            // Stat_Dropped
            // 
            this.Stat_Dropped.Location = new System.Drawing.Point(72, 24);
            this.Stat_Dropped.Name = "Stat_Dropped";
            this.Stat_Dropped.ReadOnly = true;
            this.Stat_Dropped.Size = new System.Drawing.Size(83, 20);
            this.Stat_Dropped.TabIndex = 1;
            this.Stat_Dropped.TabStop = false;
            // 
            // Stat_Passed
            // 
            this.Stat_Passed.Location = new System.Drawing.Point(72, 50);
            this.Stat_Passed.Name = "Stat_Passed";
            this.Stat_Passed.ReadOnly = true;
            this.Stat_Passed.Size = new System.Drawing.Size(83, 20);
            this.Stat_Passed.TabIndex = 2;
            this.Stat_Passed.TabStop = false;
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(6, 130);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(58, 16);
            this.label9.TabIndex = 10;
            this.label9.Text = "Black list";
            this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(6, 104);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(58, 16);
            this.label7.TabIndex = 8;
            this.label7.Text = "Total";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(9, 78);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(55, 16);
            this.label6.TabIndex = 6;
            this.label6.Text = "No rule";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(6, 26);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(58, 16);
            this.label4.TabIndex = 4;
            this.label4.Text = "Dropped";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(6, 52);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(58, 16);
            this.label5.TabIndex = 2;
            this.label5.Text = "Passed";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // RulesList
            // 
            this.RulesList.AllowUserToAddRows = false;
            this.RulesList.AllowUserToDeleteRows = false;
            this.RulesList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.RulesList.BackgroundColor = System.Drawing.SystemColors.Control;
            this.RulesList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.RulesList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.RuleNumberColumn,
            this.RuleActiveColumn,
            this.RuleLogColumn,
            this.RuleTypeColumn,
            this.RuleNameColumn,
            this.RuleEqualActionColumn,
            this.RuleNotEqualActionColumn,
            this.RuleDirectionColumn,
            this.RuleIndexColumn});
            this.RulesList.Location = new System.Drawing.Point(6, 12);
            this.RulesList.Name = "RulesList";
            this.RulesList.RowHeadersVisible = false;
            this.RulesList.RowTemplate.Height = 20;
            this.RulesList.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.RulesList.Size = new System.Drawing.Size(713, 271);
            this.RulesList.TabIndex = 1;
            this.RulesList.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.RulesList_CellBeginEdit);
            this.RulesList.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.RulesList_CellDoubleClick);
            this.RulesList.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.RulesList_CellFormatting);
            this.RulesList.CellParsing += new System.Windows.Forms.DataGridViewCellParsingEventHandler(this.RulesList_CellParsing);
            this.RulesList.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.RulesList_CellValidating);
            this.RulesList.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.RulesList_CellEndEdit);
            this.RulesList.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.RulesList_CellValueChanged);
            this.RulesList.SelectionChanged += new System.EventHandler(this.RulesList_SelectionChanged);
            // 
            // RuleNumberColumn
            // 
            this.RuleNumberColumn.HeaderText = "#";
            this.RuleNumberColumn.Name = "RuleNumberColumn";
            this.RuleNumberColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.RuleNumberColumn.Width = 40;
            // 
            // RuleActiveColumn
            // 
            this.RuleActiveColumn.HeaderText = "Active";
            this.RuleActiveColumn.Name = "RuleActiveColumn";
            this.RuleActiveColumn.Width = 50;
            // 
            // RuleLogColumn
            // 
            this.RuleLogColumn.HeaderText = "Log";
            this.RuleLogColumn.Name = "RuleLogColumn";
            this.RuleLogColumn.Width = 50;
            // 
            // RuleTypeColumn
            // 
            this.RuleTypeColumn.HeaderText = "Type";
            this.RuleTypeColumn.Name = "RuleTypeColumn";
            this.RuleTypeColumn.ReadOnly = true;
            this.RuleTypeColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.RuleTypeColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.RuleTypeColumn.Width = 50;
            // 
            // RuleNameColumn
            // 
            this.RuleNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.RuleNameColumn.HeaderText = "Rule name";
            this.RuleNameColumn.Name = "RuleNameColumn";
            this.RuleNameColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // RuleEqualActionColumn
            // 
            this.RuleEqualActionColumn.HeaderText = "Equal";
            this.RuleEqualActionColumn.Name = "RuleEqualActionColumn";
            this.RuleEqualActionColumn.Width = 60;
            // 
            // RuleNotEqualActionColumn
            // 
            this.RuleNotEqualActionColumn.HeaderText = "Not equal";
            this.RuleNotEqualActionColumn.Name = "RuleNotEqualActionColumn";
            this.RuleNotEqualActionColumn.Width = 60;
            // 
            // RuleDirectionColumn
            // 
            this.RuleDirectionColumn.HeaderText = "Direction";
            this.RuleDirectionColumn.Name = "RuleDirectionColumn";
            this.RuleDirectionColumn.Width = 60;
            // 
            // RuleIndexColumn
            // 
            this.RuleIndexColumn.HeaderText = "Index";
            this.RuleIndexColumn.Name = "RuleIndexColumn";
            this.RuleIndexColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.RuleIndexColumn.Width = 60;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel1.Controls.Add(this.ApplyChanges);
            this.flowLayoutPanel1.Controls.Add(this.CancelChanges);
            this.flowLayoutPanel1.Controls.Add(this.BlackListBtn);
            this.flowLayoutPanel1.Controls.Add(this.FixIndexes);
            this.flowLayoutPanel1.Controls.Add(this.Action);
            this.flowLayoutPanel1.Controls.Add(this.label1);
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(173, 427);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(546, 25);
            this.flowLayoutPanel1.TabIndex = 11;
            // 
            // ApplyChanges
            // 
            this.ApplyChanges.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.ApplyChanges.AutoSize = true;
            this.ApplyChanges.Location = new System.Drawing.Point(466, 7);
            this.ApplyChanges.Name = "ApplyChanges";
            this.ApplyChanges.Size = new System.Drawing.Size(77, 13);
            this.ApplyChanges.TabIndex = 0;
            this.ApplyChanges.TabStop = true;
            this.ApplyChanges.Text = "Apply changes";
            this.ApplyChanges.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ApplyChanges_LinkClicked);
            // 
            // CancelChanges
            // 
            this.CancelChanges.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.CancelChanges.AutoSize = true;
            this.CancelChanges.Location = new System.Drawing.Point(376, 7);
            this.CancelChanges.Name = "CancelChanges";
            this.CancelChanges.Size = new System.Drawing.Size(84, 13);
            this.CancelChanges.TabIndex = 1;
            this.CancelChanges.TabStop = true;
            this.CancelChanges.Text = "Cancel changes";
            this.CancelChanges.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.CancelChanges_LinkClicked);
            // 
            // BlackListBtn
            // 
            this.BlackListBtn.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.BlackListBtn.AutoSize = true;
            this.BlackListBtn.Location = new System.Drawing.Point(321, 7);
            this.BlackListBtn.Name = "BlackListBtn";
            this.BlackListBtn.Size = new System.Drawing.Size(49, 13);
            this.BlackListBtn.TabIndex = 2;
            this.BlackListBtn.TabStop = true;
            this.BlackListBtn.Text = "Black list";
            this.BlackListBtn.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.BlackListBtn_LinkClicked);
            // 
            // FixIndexes
            // 
            this.FixIndexes.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.FixIndexes.AutoSize = true;
            this.FixIndexes.Location = new System.Drawing.Point(256, 7);
            this.FixIndexes.Name = "FixIndexes";
            this.FixIndexes.Size = new System.Drawing.Size(59, 13);
            this.FixIndexes.TabIndex = 3;
            this.FixIndexes.TabStop = true;
            this.FixIndexes.Text = "Fix indexes";
            this.FixIndexes.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.FixIndexes_LinkClicked);
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(725, 482);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.RulesList);
            this.Controls.Add(this.statusBar1);
            this.Controls.Add(this.groupBox1);
            this.Menu = this.mainMenu1;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel4)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.RulesList)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
