namespace sTorrent;

/// <summary>
/// Пункт боковой панели: вид категории и, для меток, полный путь метки.
/// </summary>
internal sealed record Category(CategoryKind Kind, string Label = "");
