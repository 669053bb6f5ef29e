using Microsoft.VisualBasic.FileIO;
using sTorrent.Core;

namespace sTorrent;

/// <summary>Отправка файлов и папок в корзину по действию «Удалить файлы с диска».</summary>
internal static class RecycleBin
{
    /// <remarks>
    /// Тот же механизм, что и «Удалить» в Проводнике. Ошибки (файл занят, нет прав, отмена) пишутся
    /// в журнал, чтобы один упрямый файл не обрывал удаление остальных.
    /// </remarks>
    public static void Delete(string path)
    {
        try
        {
            // A path that is neither a file nor a folder is silently ignored.
            if (File.Exists(path))
                FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            else if (Directory.Exists(path))
                FileSystem.DeleteDirectory(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OperationCanceledException)
        {
            Log.Error(Tr.F("Не удалось удалить {0}", path), ex);
        }
    }
}
