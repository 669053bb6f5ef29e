using System.Drawing;
using System.Windows.Forms;
using MonoTorrent.Client;

namespace sTorrent.Ui;

/// <summary>
/// Icon kind for commands, torrent states, categories and the application.
/// </summary>
internal enum IconKind
{
    Add,
    AddUrl,
    Create,
    Remove,
    Start,
    Pause,
    Stop,
    Settings,
    MoveUp,
    MoveDown,
    Downloading,
    Seeding,
    Paused,
    Stopped,
    Completed,
    Error,
    Checking,
    Metadata,
    All,
    Active,
    Inactive,
    Hidden,
    Label,
    NoLabel,
    Folder,
    App
}
