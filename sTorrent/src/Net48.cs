using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace sTorrent;

/// <summary>Members the program calls that net48 lacks, in their nearest net48 form.</summary>
internal static class Net48
{
    extension(Path)
    {
        /// <summary>A drive or UNC path on Windows, a path from the root elsewhere.</summary>
        public static bool IsPathFullyQualified(string path) =>
            Path.DirectorySeparatorChar == '\\'
                ? Regex.IsMatch(path, @"^([A-Za-z]:[\\/]|\\\\|//)")
                : path.StartsWith("/", StringComparison.Ordinal);
    }

    extension(HttpRequestException ex)
    {
        /// <summary>net48 keeps the status only in the message: "… status code does not indicate success: 404 (Not Found).".</summary>
        public HttpStatusCode? StatusCode =>
            Regex.Match(ex.Message, @"\b([1-5]\d\d)\b") is { Success: true } m ? (HttpStatusCode)int.Parse(m.Groups[1].Value) : null;
    }
}
