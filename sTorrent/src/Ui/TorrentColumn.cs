/*
 * Describes one torrent list column: its header, width, and delegates that turn a TorrentItem into
 * display text and a sort key.
 */
using System;
using System.Windows.Forms;
using MonoTorrent.Client;
using sTorrent.Core;

namespace sTorrent.Ui;

/// <summary>
/// Columns are left-aligned, shown by default and marked Dynamic unless the caller passes other
/// values.
/// </summary>
internal sealed record TorrentColumn(
	string Key,
	string MenuTitle,
	string Title,
	int Width,
	Func<TorrentItem, string> Text,
	Func<TorrentItem, IComparable> SortKey,
	HorizontalAlignment Align = HorizontalAlignment.Left,
	bool VisibleByDefault = true,
	bool Dynamic = true);
