/*
 * Defines one-character type codes and a read-only table that maps game-side names to an interface
 * code, a type character and a flag. The char constants have the same shape as SerialServer's
 * commandType argument, which leads each line written to the port. The table is mostly grouped by
 * station: each group shares one two-character code and holds a signal indicator, a point
 * indicator in all but the first group, a codify entry, and a signal knob and a point knob. Block
 * indicators follow the station groups, and each one has a code of its own.
 */
using System.Collections.Generic;

namespace SerialTrafficControl;

/// <summary>
/// Every member is a compile-time constant except GameToInterface, which a static initializer
/// builds; a bad entry such as a duplicate key therefore throws a TypeInitializationException on
/// the first access to that table.
/// </summary>
public static class Constants
{
    /// <summary>
    /// Type of the block entries at the end of the table; unlike station entries, each block key
    /// has its own code, running in consecutive order from 23 to 6F, and every one carries false.
    /// </summary>
    public const char BlockIndicator = 'B';
    /// <summary>
    /// Type of the odd-numbered key in each station group, e.g. "9" in group 02; that number is
    /// also the first one in the group's codify key, code-9-10.
    /// </summary>
    public const char PointKnob = 'P';
    /// <summary>
    /// Type of the second entry in a station group, whose key is an opaque string used exactly as
    /// written; group 01 has no entry of this type, so it holds four entries instead of five.
    /// </summary>
    public const char PointIndicator = 'Q';
    /// <summary>
    /// Type of the even-numbered key in each station group, always one above that group's point
    /// knob key, e.g. "10" beside "9"; it is the second number in the codify key.
    /// </summary>
    public const char SignalKnob = 'S';
    /// <summary>
    /// Type of the first entry in each station group, keyed by a short name ending in -w or -e,
    /// such as rh-w; the code it carries is shared by every other entry in that group.
    /// </summary>
    public const char SignalIndicator = 'T';
    /// <summary>
    /// No entry in GameToInterface carries this type.
    /// </summary>
    public const char GetStateCommand = 'G';
    /// <summary>
    /// Type of the code-N-M entries, where N is the group's point knob key and M is its signal knob
    /// key; like the knobs, these entries carry true.
    /// </summary>
    public const char CodifyCommand = 'C';
    /// <summary>
    /// As with GetStateCommand, no table entry carries this type.
    /// </summary>
    public const char LabelCommand = 'L';

    /// <summary>
    /// Maps a name to (interface code, type character, flag). The flag is true exactly for knob and
    /// codify entries and false for every indicator. Station codes run from 01 to 22 and block
    /// codes from 23 to 6F, so no code is shared between a station group and a block. For example,
    /// "code-9-10" maps to ("02", 'C', true) and shares code 02 with rh-w, Ngfq, 10 and 9. Keys use
    /// the default string comparer, so matching is ordinal and case-sensitive.
    /// </summary>
    public static readonly Dictionary<string, (string, char, bool)> GameToInterface = new()
    // 0-1 Arizona Avenue
    {
        { "an-e", ("01", Constants.SignalIndicator, false) },
        { "code-7-8", ("01", Constants.CodifyCommand, true) },
        { "8", ("01", Constants.SignalKnob, true) },
        { "7", ("01", Constants.PointKnob, true) },

        // 0-2 R-H West
        { "rh-w", ("02", Constants.SignalIndicator, false) },
        { "Ngfq", ("02", Constants.PointIndicator, false) },
        { "code-9-10", ("02", Constants.CodifyCommand, true) },
        { "10", ("02", Constants.SignalKnob, true) },
        { "9", ("02", Constants.PointKnob, true) },

        // 0-3 R-H East East
        { "rh-e", ("03", Constants.SignalIndicator, false) },
        { "Nyta", ("03", Constants.PointIndicator, false) },
        { "code-11-12", ("03", Constants.CodifyCommand, true) },
        { "12", ("03", Constants.SignalKnob, true) },
        { "11", ("03", Constants.PointKnob, true) },
        
        // 0-4 Tyson West
        { "to-w", ("04", Constants.SignalIndicator, false) },
        { "Nafa", ("04", Constants.PointIndicator, false) },
        { "code-13-14", ("04", Constants.CodifyCommand, true) },
        { "14", ("04", Constants.SignalKnob, true) },
        { "13", ("04", Constants.PointKnob, true) },

        // 0-5 Tyson East
        { "to-e", ("05", Constants.SignalIndicator, false) },
        { "Njjn", ("05", Constants.PointIndicator, false) },
        { "code-15-16", ("05", Constants.CodifyCommand, true) },
        { "16", ("05", Constants.SignalKnob, true) },
        { "15", ("05", Constants.PointKnob, true) },

        // 0-6 Nacozari West
        { "na-w", ("06", Constants.SignalIndicator, false) },
        { "Nzbh", ("06", Constants.PointIndicator, false) },
        { "code-17-18", ("06", Constants.CodifyCommand, true) },
        { "18", ("06", Constants.SignalKnob, true) },
        { "17", ("06", Constants.PointKnob, true) },

        // 0-7 Nacozari East
        { "na-e", ("07", Constants.SignalIndicator, false) },
        { "Nt5l", ("07", Constants.PointIndicator, false) },
        { "code-19-20", ("07", Constants.CodifyCommand, true) },
        { "20", ("07", Constants.SignalKnob, true) },
        { "19", ("07", Constants.PointKnob, true) },

        // 0-8 Whittaker West
        { "we-w", ("08", Constants.SignalIndicator, false) },
        { "Ndeq", ("08", Constants.PointIndicator, false) },
        { "code-21-22", ("08", Constants.CodifyCommand, true) },
        { "22", ("08", Constants.SignalKnob, true) },
        { "21", ("08", Constants.PointKnob, true) },

        // 0-9 Whittaker East
        { "we-e", ("09", Constants.SignalIndicator, false) },
        { "Njiy", ("09", Constants.PointIndicator, false) },
        { "code-23-24", ("09", Constants.CodifyCommand, true) },
        { "24", ("09", Constants.SignalKnob, true) },
        { "23", ("09", Constants.PointKnob, true) },

        // 0-A MacCorkle West
        { "mc-w", ("0A", Constants.SignalIndicator, false) },
        { "N8lm", ("0A", Constants.PointIndicator, false) },
        { "code-25-26", ("0A", Constants.CodifyCommand, true) },
        { "26", ("0A", Constants.SignalKnob, true) },
        { "25", ("0A", Constants.PointKnob, true) },

        // 0-B MacCorkle East
        { "mc-e", ("0B", Constants.SignalIndicator, false) },
        { "Ngf4", ("0B", Constants.PointIndicator, false) },
        { "code-27-28", ("0B", Constants.CodifyCommand, true) },
        { "28", ("0B", Constants.SignalKnob, true) },
        { "27", ("0B", Constants.PointKnob, true) },

        // 0-C Bokits West
        { "bk-w", ("0C", Constants.SignalIndicator, false) },
        { "Nmnw", ("0C", Constants.PointIndicator, false) },
        { "code-31-32", ("0C", Constants.CodifyCommand, true) },
        { "32", ("0C", Constants.SignalKnob, true) },
        { "31", ("0C", Constants.PointKnob, true) },

        // 0-D Bokits East
        { "bk-e", ("0D", Constants.SignalIndicator, false) },
        { "Nptq", ("0D", Constants.PointIndicator, false) },
        { "code-33-34", ("0D", Constants.CodifyCommand, true) },
        { "34", ("0D", Constants.SignalKnob, true) },
        { "33", ("0D", Constants.PointKnob, true) },

        // 0-E Aja West
        { "aj-w", ("0E", Constants.SignalIndicator, false) },
        { "Nowf", ("0E", Constants.PointIndicator, false) },
        { "code-35-36", ("0E", Constants.CodifyCommand, true) },
        { "36", ("0E", Constants.SignalKnob, true) },
        { "35", ("0E", Constants.PointKnob, true) },

        // 0-F Aja East
        { "aj-e", ("0F", Constants.SignalIndicator, false) },
        { "as9kuk", ("0F", Constants.PointIndicator, false) },
        { "code-37-38", ("0F", Constants.CodifyCommand, true) },
        { "38", ("0F", Constants.SignalKnob, true) },
        { "37", ("0F", Constants.PointKnob, true) },

        // 1-0 Hwy 75 West
        { "hw-w", ("10", Constants.SignalIndicator, false) },
        { "8ye1hw", ("10", Constants.PointIndicator, false) },
        { "code-41-42", ("10", Constants.CodifyCommand, true) },
        { "42", ("10", Constants.SignalKnob, true) },
        { "41", ("10", Constants.PointKnob, true) },

        // 1-1 Hwy 75 East
        { "hw-e", ("11", Constants.SignalIndicator, false) },
        { "vjv1s7", ("11", Constants.PointIndicator, false) },
        { "code-43-44", ("11", Constants.CodifyCommand, true) },
        { "44", ("11", Constants.SignalKnob, true) },
        { "43", ("11", Constants.PointKnob, true) },

        // 1-2 Bryson West
        { "br-w", ("12", Constants.SignalIndicator, false) },
        { "Nx1u", ("12", Constants.PointIndicator, false) },
        { "code-45-46", ("12", Constants.CodifyCommand, true) },
        { "46", ("12", Constants.SignalKnob, true) },
        { "45", ("12", Constants.PointKnob, true) },

        // 1-3 Bryson East
        { "br-e", ("13", Constants.SignalIndicator, false) },
        { "qefeuz", ("13", Constants.PointIndicator, false) },
        { "code-47-48", ("13", Constants.CodifyCommand, true) },
        { "48", ("13", Constants.SignalKnob, true) },
        { "47", ("13", Constants.PointKnob, true) },

        // 1-4 Gila Siding
        { "gi-w", ("14", Constants.SignalIndicator, false) },
        { "Ne4lh", ("14", Constants.PointIndicator, false) },
        { "code-49-50", ("14", Constants.CodifyCommand, true) },
        { "50", ("14", Constants.SignalKnob, true) },
        { "49", ("14", Constants.PointKnob, true) },

        // 1-5 Gila Siding
        { "gi-e", ("15", Constants.SignalIndicator, false) },
        { "Nbier", ("15", Constants.PointIndicator, false) },
        { "code-51-52", ("15", Constants.CodifyCommand, true) },
        { "52", ("15", Constants.SignalKnob, true) },
        { "51", ("15", Constants.PointKnob, true) },

        // 1-6 Electra West
        { "el-w", ("16", Constants.SignalIndicator, false) },
        { "Ntmja", ("16", Constants.PointIndicator, false) },
        { "code-53-54", ("16", Constants.CodifyCommand, true) },
        { "54", ("16", Constants.SignalKnob, true) },
        { "53", ("16", Constants.PointKnob, true) },

        // 1-7 Electra East
        { "el-e", ("17", Constants.SignalIndicator, false) },
        { "Nix4y", ("17", Constants.PointIndicator, false) },
        { "code-55-56", ("17", Constants.CodifyCommand, true) },
        { "56", ("17", Constants.SignalKnob, true) },
        { "55", ("17", Constants.PointKnob, true) },

        // 1-8 Whaley West
        { "wh-w", ("18", Constants.SignalIndicator, false) },
        { "Ns9i", ("18", Constants.PointIndicator, false) },
        { "code-61-62", ("18", Constants.CodifyCommand, true) },
        { "62", ("18", Constants.SignalKnob, true) },
        { "61", ("18", Constants.PointKnob, true) },

        // 1-9 Whaley East
        { "wh-e", ("19", Constants.SignalIndicator, false) },
        { "1tyb88", ("19", Constants.PointIndicator, false) },
        { "code-63-64", ("19", Constants.CodifyCommand, true) },
        { "64", ("19", Constants.SignalKnob, true) },
        { "63", ("19", Constants.PointKnob, true) },

        // 1-A Tovrea West
        { "tv-w", ("1A", Constants.SignalIndicator, false) },
        { "Nd8q", ("1A", Constants.PointIndicator, false) },
        { "code-65-66", ("1A", Constants.CodifyCommand, true) },
        { "66", ("1A", Constants.SignalKnob, true) },
        { "65", ("1A", Constants.PointKnob, true) },

        // 1-B Tovrea East
        { "tv-e", ("1B", Constants.SignalIndicator, false) },
        { "Nfif", ("1B", Constants.PointIndicator, false) },
        { "code-67-68", ("1B", Constants.CodifyCommand, true) },
        { "68", ("1B", Constants.SignalKnob, true) },
        { "67", ("1B", Constants.PointKnob, true) },

        // 1-C Trout West
        { "bc-w", ("1C", Constants.SignalIndicator, false) },
        { "N8ua", ("1C", Constants.PointIndicator, false) },
        { "code-71-72", ("1C", Constants.CodifyCommand, true) },
        { "72", ("1C", Constants.SignalKnob, true) },
        { "71", ("1C", Constants.PointKnob, true) },

        // 1-D Trout East
        { "bc-e", ("1D", Constants.SignalIndicator, false) },
        { "Nn83", ("1D", Constants.PointIndicator, false) },
        { "code-73-74", ("1D", Constants.CodifyCommand, true) },
        { "74", ("1D", Constants.SignalKnob, true) },
        { "73", ("1D", Constants.PointKnob, true) },

        // 1-E Cottonwood West
        { "cw-w", ("1E", Constants.SignalIndicator, false) },
        { "N3d7", ("1E", Constants.PointIndicator, false) },
        { "code-77-78", ("1E", Constants.CodifyCommand, true) },
        { "78", ("1E", Constants.SignalKnob, true) },
        { "77", ("1E", Constants.PointKnob, true) },

        // 1-F Cottonwood East
        { "cw-e", ("1F", Constants.SignalIndicator, false) },
        { "N6cv", ("1F", Constants.PointIndicator, false) },
        { "code-79-80", ("1F", Constants.CodifyCommand, true) },
        { "80", ("1F", Constants.SignalKnob, true) },
        { "79", ("1F", Constants.PointKnob, true) },

        // 2-0 Deblois West
        { "db-w", ("20", Constants.SignalIndicator, false) },
        { "Njl4", ("20", Constants.PointIndicator, false) },
        { "code-83-84", ("20", Constants.CodifyCommand, true) },
        { "84", ("20", Constants.SignalKnob, true) },
        { "83", ("20", Constants.PointKnob, true) },

        // 2-1 Deblois East
        { "db-e", ("21", Constants.SignalIndicator, false) },
        { "Navi", ("21", Constants.PointIndicator, false) },
        { "code-85-86", ("21", Constants.CodifyCommand, true) },
        { "86", ("21", Constants.SignalKnob, true) },
        { "85", ("21", Constants.PointKnob, true) },

        // 2-2 Seneca Yard West
        { "sy-w", ("22", Constants.SignalIndicator, false) },
        { "Nyi1", ("22", Constants.PointIndicator, false) },
        { "code-89-90", ("22", Constants.CodifyCommand, true) },
        { "90", ("22", Constants.SignalKnob, true) },
        { "89", ("22", Constants.PointKnob, true) },

        // Block indicators
        { "an-app", ("23", Constants.BlockIndicator, false) },
        { "rh-an-3", ("24", Constants.BlockIndicator, false) },
        { "rh-an-2", ("25", Constants.BlockIndicator, false) },
        { "rh-an-1", ("26", Constants.BlockIndicator, false) },
        { "rh-ms", ("27", Constants.BlockIndicator, false) },
        { "rh-mm", ("28", Constants.BlockIndicator, false) },
        { "to-rh-2", ("29", Constants.BlockIndicator, false) },
        { "to-rh-1", ("2A", Constants.BlockIndicator, false) },
        { "to-mm", ("2B", Constants.BlockIndicator, false) },
        { "to-ms", ("2C", Constants.BlockIndicator, false) },
        { "na-to-3", ("2D", Constants.BlockIndicator, false) },
        { "na-to-2", ("2E", Constants.BlockIndicator, false) },
        { "na-to-1", ("2F", Constants.BlockIndicator, false) },
        { "na-mm", ("30", Constants.BlockIndicator, false) },
        { "na-ms", ("31", Constants.BlockIndicator, false) },
        { "we-na-3", ("32", Constants.BlockIndicator, false) },
        { "we-na-2", ("33", Constants.BlockIndicator, false) },
        { "we-na-1", ("34", Constants.BlockIndicator, false) },
        { "we-ms", ("35", Constants.BlockIndicator, false) },
        { "we-mm", ("36", Constants.BlockIndicator, false) },
        { "mc-we-3", ("37", Constants.BlockIndicator, false) },
        { "mc-we-2", ("38", Constants.BlockIndicator, false) },
        { "mc-we-1", ("39", Constants.BlockIndicator, false) },
        { "mc-ms", ("3A", Constants.BlockIndicator, false) },
        { "mc-mm", ("3B", Constants.BlockIndicator, false) },
        { "bk-mc-3", ("3C", Constants.BlockIndicator, false) },
        { "bk-mc-2", ("3D", Constants.BlockIndicator, false) },
        { "bk-mc-1", ("3E", Constants.BlockIndicator, false) },
        { "bk-mm", ("3F", Constants.BlockIndicator, false) },
        { "bk-ms", ("40", Constants.BlockIndicator, false) },
        { "aj-bk-2", ("41", Constants.BlockIndicator, false) },
        { "aj-bk-1", ("42", Constants.BlockIndicator, false) },
        { "aj-bk-co", ("43", Constants.BlockIndicator, false) },
        { "aj-mm", ("44", Constants.BlockIndicator, false) },
        { "aj-hw-co", ("45", Constants.BlockIndicator, false) },
        { "hw-aj", ("46", Constants.BlockIndicator, false) },
        { "hw-mm", ("47", Constants.BlockIndicator, false) },
        { "hw-ms", ("48", Constants.BlockIndicator, false) },
        { "bryson-ww3", ("49", Constants.BlockIndicator, false) },
        { "bryson-ww2", ("4A", Constants.BlockIndicator, false) },
        { "bryson-ww1", ("4B", Constants.BlockIndicator, false) },
        { "bryson-w", ("4C", Constants.BlockIndicator, false) },
        { "bryson-ws", ("4D", Constants.BlockIndicator, false) },
        { "bryson-wm", ("4E", Constants.BlockIndicator, false) },
        { "br-m-ms", ("4F", Constants.BlockIndicator, false) },
        { "br-m-mm", ("50", Constants.BlockIndicator, false) },
        { "br-m-em", ("51", Constants.BlockIndicator, false) },
        { "br-m-es", ("52", Constants.BlockIndicator, false) },
        { "bryson-em", ("53", Constants.BlockIndicator, false) },
        { "br-gi-1", ("54", Constants.BlockIndicator, false) },
        { "br-gi-0", ("55", Constants.BlockIndicator, false) },
        { "gi-ms", ("56", Constants.BlockIndicator, false) },
        { "gi-mm", ("57", Constants.BlockIndicator, false) },
        { "el-gi-2", ("58", Constants.BlockIndicator, false) },
        { "el-gi-1", ("59", Constants.BlockIndicator, false) },
        { "el-mm", ("5A", Constants.BlockIndicator, false) },
        { "el-ms", ("5B", Constants.BlockIndicator, false) },
        { "wh-el-2", ("5C", Constants.BlockIndicator, false) },
        { "wh-el-1", ("5D", Constants.BlockIndicator, false) },
        { "wh-ms", ("5E", Constants.BlockIndicator, false) },
        { "wh-mm", ("5F", Constants.BlockIndicator, false) },
        { "tv-wh-2", ("60", Constants.BlockIndicator, false) },
        { "tv-wh-1", ("61", Constants.BlockIndicator, false) },
        { "tv-mm", ("62", Constants.BlockIndicator, false) },
        { "tv-ms", ("63", Constants.BlockIndicator, false) },
        { "bc-tv-2", ("64", Constants.BlockIndicator, false) },
        { "bc-tv-1", ("65", Constants.BlockIndicator, false) },
        { "bc-ms", ("66", Constants.BlockIndicator, false) },
        { "bc-mm", ("67", Constants.BlockIndicator, false) },
        { "cw-bc-2", ("68", Constants.BlockIndicator, false) },
        { "cw-bc-1", ("69", Constants.BlockIndicator, false) },
        { "cw-ms", ("6A", Constants.BlockIndicator, false) },
        { "cw-mm", ("6B", Constants.BlockIndicator, false) },
        { "db-cw", ("6C", Constants.BlockIndicator, false) },
        { "db-mm", ("6D", Constants.BlockIndicator, false) },
        { "db-ms", ("6E", Constants.BlockIndicator, false) },
        { "sy-db", ("6F", Constants.BlockIndicator, false) },
    };
}
