using System.Globalization;

namespace sTorrent.Core;

public static class ByteSize
{
    private static readonly string[] Units = ["Б", "КБ", "МБ", "ГБ", "ТБ"];

    /// <summary>Bytes in binary units, e.g. 1536 gives "1.5 КБ".</summary>
    public static string Format(long bytes)
    {
        double value = bytes;
        int unit = 0;
        // Stops at the largest unit, so a huge value stays in ТБ, e.g. 2048 ТБ. Math.Abs lets
        // negative values scale too.
        while (Math.Abs(value) >= 1024 && unit < Units.Length - 1)
        {
            value /= 1024;
            unit++;
        }
        // Whole bytes have no decimals; the larger units get up to two.
        string number = unit == 0 ? value.ToString("0", CultureInfo.CurrentCulture) : value.ToString("0.##", CultureInfo.CurrentCulture);
        return number + " " + Translation.Translate(Units[unit]);
    }
}
