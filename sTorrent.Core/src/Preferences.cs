/*
 * Declares the option sets for transfer mode, scheduling, transfer caps, double-click handling,
 * encryption, log severity and queue moves as plain enums.
 */
namespace sTorrent.Core
{
    public enum TransferMode { Normal, SeedOnly, Stopped }
    public enum ScheduleMode { Full, Limited, Stop, SeedOnly }
    public enum TransferCapUnit { MB, GB }
    public enum TransferCapType { Upload, Download, Both }

    public enum DoubleClickAction { OpenFolder, Properties, StartStop, OpenFile, Nothing }

    public enum EncryptionMode { Enabled, Forced, Disabled }

    public enum LogLevel { Info, Warning, Error }

    public enum QueueMove { Top, Up, Down, Bottom }
}
