/*
 * Declares the option sets for filter rules as enums. Apart from Mode, each enum is byte-backed
 * and gives every member a readable Description text.
 */
using System.ComponentModel;

namespace IPFilterGUI
{
    /// <summary>
    /// Unlike FilterMode, Mode carries no Description labels and keeps the default int backing.
    /// </summary>
    enum Mode
    {
        And,
        Or
    }
    enum FilterType : byte
    {
        [Description("IP4")]
        IP4,
        [Description("ICQ UIN")]
        ICQUIN,
        [Description("TCP")]
        TCP,
        [Description("UDP")]
        UDP,
        [Description("ICMP")]
        ICMP,
        [Description("Content")]
        Content,
        [Description("Speed")]
        Speed

    }
    /// <summary>
    /// Comparison operator for a rule. Member order sets the stored byte, so Equal is 0 and LEqual
    /// is 3.
    /// </summary>
    enum FilterValue : byte
    {
        [Description("=")]
        Equal,
        [Description("!=")]
        NotEqual,
        [Description(">=")]
        GEqual,
        [Description("<=")]
        LEqual
    }
    enum FilterAction : byte
    {
        [Description("Drop")]
        Drop,
        [Description("Pass")]
        Pass,
        [Description("Check Next Rule")]
        Next,
        [Description("Jump To")]
        Jump
    }
    enum FilterDirection : byte
    {
        [Description("Input")]
        In,
        [Description("Output")]
        Out,
        [Description("Both")]
        InAndOut
    }
    /// <summary>
    /// Three-state flag condition: Any is 0, False is 1 and True is 2. The labels "Not Set" and
    /// "Set" differ from the member names.
    /// </summary>
    enum FilterFlag : byte
    {
        [Description("Any")]
        Any,
        [Description("Not Set")]
        False,
        [Description("Set")]
        True
    }
    enum FilterMode : byte
    {
        [Description("AND")]
        And,
        [Description("OR")]
        Or
    }
}
