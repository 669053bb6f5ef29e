using System.Windows.Forms;
using sTorrent.Core;

namespace sTorrent.Updates;

/// <summary>
/// What to do with a downloaded release.
/// </summary>
internal enum UpdateChoice
{
    /// <summary>"Later".</summary>
    Later,

    /// <summary>"Restart now".</summary>
    RestartNow,

    /// <summary>"On exit".</summary>
    OnExit,

    /// <summary>"Skip".</summary>
    Skip
}
