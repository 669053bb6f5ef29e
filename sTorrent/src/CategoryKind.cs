using System.Windows.Forms;
using MonoTorrent;

namespace sTorrent;

/// <summary>
/// The type of category an item leads to.
/// </summary>
internal enum CategoryKind
{
    All,
    Downloading,
    Seeding,
    Completed,
    Active,
    /// <summary>
    /// Members above this point are the fixed status filters.
    /// </summary>
    Inactive,

    /// <summary>Torrents the user has hidden; they show in no other category.</summary>
    Hidden,

    /// <summary>Node "Labels" (not a filter).</summary>
    LabelsRoot,

    /// <summary>Without a label.</summary>
    NoLabel,

    /// <summary>A specific label.</summary>
    Label
}
