using System;
using System.Collections.Generic;
using System.IO;
using MonoTorrent;
using MonoTorrent.BEncoding;

namespace sTorrent.Core;

/// <summary>Разбор .torrent-файлов: часть клиентов пишет «creation date» строкой, и такой файл не разбирается — чиним на входе.</summary>
public static class TorrentFiles
{
    /// <summary>Разбирает .torrent-файл; если в нём «creation date» записано не числом, убирает это поле и разбирает правленый торрент.</summary>
    /// <param name="cleanBytes">Байты торрента для сохранения: исходные или без нестандартных полей.</param>
    public static Torrent Load(byte[] bytes, out byte[] cleanBytes)
    {
        try
        {
            var torrent = Torrent.Load(bytes);
            // A torrent that loads as is keeps its original bytes.
            cleanBytes = bytes;
            return torrent;
        }
        catch (Exception ex) when (ex is TorrentException or BEncodingException)
        {
            // Anything whose root is not a dictionary is rejected, with the load error as the
            // inner exception.
            if (BEncodedValue.Decode(bytes, false) is not BEncodedDictionary root)
                throw new InvalidDataException(Translation.Translate("Это не .torrent-файл."), ex);

            var fixedFields = new List<string>();
            // Only non-number values are removed. A numeric "creation date" means the failure lies
            // elsewhere.
            foreach (var key in new[] { "creation date" })
                if (root.TryGetValue(key, out var value) && value is not BEncodedNumber)
                {
                    root.Remove(key);
                    fixedFields.Add(key);
                }
            // Nothing was removed, so the original load error is rethrown with its stack.
            if (fixedFields.Count == 0) throw;

            // The saved bytes are re-encoded from the edited dictionary. If this load also fails,
            // that error reaches the caller.
            cleanBytes = root.Encode();
            var torrent = Torrent.Load(cleanBytes);
            Log.Info(Translation.Format("«{0}»: в .torrent убраны нестандартные поля ({1})", torrent.Name, string.Join(", ", fixedFields)));
            return torrent;
        }
    }

    /// <summary>
    /// Reads the whole file into memory.
    /// </summary>
    public static Torrent Load(string path, out byte[] cleanBytes) => Load(File.ReadAllBytes(path), out cleanBytes);
}
