using Microsoft.VisualBasic.FileIO;

namespace sTorrent;

/// <summary>Move files to the OS recycle bin instead of permanently deleting them.</summary>
static class RecycleBin
{
    /// <summary>A file that can't be deleted is logged instead of throwing.</summary>
    public static void Delete(string path)
    {
        try
        {
            // A path that is neither a file nor a directory is silently ignored.
            if (File.Exists(path))
            {
                Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs,
                    RecycleOption.SendToRecycleBin);
            }
            else if (Directory.Exists(path))
            {
                Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(path, UIOption.OnlyErrorDialogs,
                    RecycleOption.SendToRecycleBin);
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or OperationCanceledException)
        {
            Log.Error(Tr.F("Не удалось удалить {0}", path), e);
        }
    }
}
