/*
 * Turns program arguments, dropped files or text, typed links and the create-torrent window into
 * torrents added to the running service, and also runs the settings dialog. Most add paths end in
 * AddTorrentFileAsync or AddMagnet. These build AddTorrentOptions from the settings, optionally
 * let the add dialog replace them, and show a DuplicateTorrentException as an information box
 * rather than an error. Dialogs are shown on the UI thread, and only the awaited service work is
 * wrapped in Run. ShowSettings copies the edited values into the shared _settings, reapplies them,
 * and can restart the program when the language changes.
 */
using sTorrent.Core;
using sTorrent.Ui;

namespace sTorrent
{
    /// <summary>Команды: добавление торрентов, создание торрента, настройки.</summary>
    internal sealed partial class MainForm
    {
        // ----------------------------------------------------- файлы в клиент

        /// <summary>
        /// Разбирает аргументы программы: .torrent-файлы и magnet-ссылки.
        /// </summary>
        /// <param name="startup">
        /// True — стартовый запуск: окно поднимается, только если переданы аргументы.
        /// </param>
        public void HandleExternalArgs(string[] args, bool startup = false)
        {
            // При старте без аргументов окно остаётся как есть.
            if (!startup || args.Length > 0)
                RestoreFromTray();

            // _service stays null until OnShown has started the engine, so arguments that arrive
            // earlier still raise the window but are dropped.
            if (_service == null || args.Length == 0)
                return;

            // Magnet strings are excluded first because they are not paths, and paths that do not
            // exist are skipped silently; AddTorrentFiles then also drops anything without a
            // .torrent extension.
            var torrents = args.Where(a => !IsMagnet(a) && File.Exists(a)).ToArray();
            if (torrents.Length > 0)
                AddTorrentFiles(torrents);

            // File additions are started before any magnet is handled, whatever their order in
            // args.
            foreach (var magnet in args.Where(IsMagnet))
                AddLink(magnet);
        }

        /// <summary>Добавляет торрент из ссылки: magnet сразу, http(s)-ссылка на .torrent — скачав его.</summary>
        private void AddLink(string link, string? label = null)
        {
            // Magnets go straight to AddMagnet, which does its own parsing and warning.
            if (IsMagnet(link))
            {
                AddMagnet(link, label);
                return;
            }

            // Anything that is neither a magnet nor http(s) is rejected here, and no download is
            // attempted.
            if (!IsHttp(link))
            {
                MessageBox.Show(this, Tr.T("Это не похоже на magnet-ссылку или адрес .torrent-файла."),
                                "sTorrent", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // An exception from the download or from AddTorrentFileAsync, such as
            // InvalidDataException for a bad file, leaves this lambda and goes to Run.
            Run(async () =>
            {
                _statusInfo.Text = Tr.T("Загрузка .torrent…");
                string temp;
                try
                {
                    temp = await TorrentService.DownloadTorrentFileAsync(new Uri(link));
                }
                finally
                {
                    // The finally clears the status text whether the download succeeds or throws.
                    _statusInfo.Text = "";
                }

                try
                {
                    await AddTorrentFileAsync(temp, label);
                }
                finally
                {
                    // The temporary file is deleted after the add attempt ends, including when the
                    // add dialog is cancelled or the add throws.
                    File.Delete(temp);
                }
            });
        }

        private void AddTorrentFiles(IEnumerable<string> paths, string? label = null)
        {
            // The extension check ignores case, so "A.TORRENT" passes. If nothing passes, or the
            // engine is not running, nothing happens and no message is shown.
            var torrents = paths.Where(p => p.EndsWith(".torrent", StringComparison.OrdinalIgnoreCase)).ToList();
            if (torrents.Count == 0 || _service == null)
                return;

            Run(async () =>
            {
                // Files are added one at a time, so any add dialogs appear in sequence. An
                // exception for one file ends the loop, and later files are not added.
                foreach (var path in torrents)
                    await AddTorrentFileAsync(path, label);
            });
        }

        private async Task AddTorrentFileAsync(string path, string? label)
        {
            // The file is parsed here, before the service sees it, so a bad file fails with its
            // own name in the message.
            if (!MonoTorrent.Torrent.TryLoad(path, out var torrent))
                throw new InvalidDataException(Tr.F("Файл «{0}» не является корректным .torrent.", Path.GetFileName(path)));

            // These defaults use the caller's label or the default one, and start the torrent
            // unless DontStartAutomatically is set.
            var options = new AddTorrentOptions
            {
                Label = label ?? DefaultLabelForNewTorrent(),
                Start = !_settings.DontStartAutomatically
            };

            if (_settings.ActivateOnAdd)
                RestoreFromTray();

            // A caller that passes a label skips the dialog. Cancelling the dialog returns without
            // adding anything and without an error.
            if (_settings.ShowAddDialog && label == null)
            {
                using var dialog = new Forms.AddTorrentForm(_service!, torrent, torrent.Name, options.Label, options.Start);
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                // The dialog's options replace the defaults entirely.
                options = dialog.Options;
            }

            try
            {
                // Only a duplicate is caught here; any other exception goes on to the caller.
                await _service!.AddTorrentFileAsync(path, options);
            }
            catch (DuplicateTorrentException ex)
            {
                MessageBox.Show(this, ex.Message, "sTorrent", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void AddMagnet(string uri, string? label = null)
        {
            // An unparsable magnet gets a warning and nothing is added.
            if (!MonoTorrent.MagnetLink.TryParse(uri, out var magnet))
            {
                MessageBox.Show(this, Tr.T("Некорректная magnet-ссылка."), "sTorrent", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var options = new AddTorrentOptions
            {
                Label = label ?? DefaultLabelForNewTorrent(),
                Start = !_settings.DontStartAutomatically
            };

            if (_settings.ActivateOnAdd)
                RestoreFromTray();

            if (_settings.ShowAddDialog && label == null)
            {
                // Имя magnet-а может отсутствовать — тогда берём хеш.
                var name = magnet.Name ?? magnet.InfoHashes.V1OrV2.ToHex();
                // The dialog gets a null torrent because a magnet carries no file list yet.
                using var dialog = new Forms.AddTorrentForm(_service!, null, name, options.Label, options.Start);
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                options = dialog.Options;
            }

            // Only the service call runs through Run; the dialog above has already closed on the
            // UI thread.
            Run(async () =>
            {
                try
                {
                    await _service!.AddMagnetAsync(uri, options);
                }
                catch (DuplicateTorrentException ex)
                {
                    MessageBox.Show(this, ex.Message, "sTorrent", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            });
        }

        private void OnDragEnterFiles(object? sender, DragEventArgs e)
        {
            // A file drop is accepted whatever the files are, since AddTorrentFiles filters them
            // later. Text is accepted only if it is a magnet once trimmed. Otherwise the effect is
            // left unchanged.
            if (e.Data?.GetDataPresent(DataFormats.FileDrop) == true)
                e.Effect = DragDropEffects.Copy;
            else if (e.Data?.GetDataPresent(DataFormats.Text) == true
                     && e.Data.GetData(DataFormats.Text) is string text && IsMagnet(text.Trim()))
                e.Effect = DragDropEffects.Copy;
        }

        private void OnDragDropFiles(object? sender, DragEventArgs e)
        {
            // A file drop takes precedence over text, and dropped text is added only when it is a
            // magnet; http links are not taken here.
            if (e.Data?.GetData(DataFormats.FileDrop) is string[] files)
                AddTorrentFiles(files);
            else if (e.Data?.GetData(DataFormats.Text) is string text && IsMagnet(text.Trim()))
                AddMagnet(text.Trim());
        }

        private void ShowCreateTorrent()
        {
            if (_service == null)
                return;

            // Only one create window exists at a time: an open one is brought to the front instead
            // of opening a second.
            if (_createTorrentForm is { IsDisposed: false })
            {
                _createTorrentForm.Activate();
                return;
            }

            // SeedCreatedTorrentAsync is handed to the window as the callback for adding and
            // seeding what it creates.
            _createTorrentForm = new Forms.CreateTorrentForm(_settings, SeedCreatedTorrentAsync);
            // On close the chosen folders are saved and the reference is cleared, so the next call
            // builds a fresh window.
            _createTorrentForm.FormClosed += (_, _) =>
            {
                _settings.Save();   // запомнить выбранные папки
                _createTorrentForm = null;
            };
            _createTorrentForm.Show(this);
        }

        /// <summary>«Добавить в клиент и сеять» из создателя: проверенные данные рядом с .torrent.</summary>
        private async Task SeedCreatedTorrentAsync(string torrentPath, string savePath)
        {
            // The create window can outlive the engine while the main window is closing, and then
            // this returns without doing anything.
            if (_service == null)
                return;

            try
            {
                // The creator has just hashed the data at savePath, so the torrent is marked
                // verified and started. The add dialog and the default label are not used here.
                await _service.AddTorrentFileAsync(torrentPath, new AddTorrentOptions
                {
                    SavePath = savePath,
                    Start = true,
                    DataVerified = true
                });
            }
            catch (DuplicateTorrentException ex)
            {
                MessageBox.Show(this, ex.Message, "sTorrent", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            // The list is refreshed even after a duplicate was reported.
            RefreshAll();
        }

        private void ShowSettings()
        {
            if (_service == null)
                return;

            var languageChanged = false;
            // Existing non-empty labels are handed to the dialog. Distinct uses the default
            // comparer, so "Movies" and "movies" both appear.
            var labels = _service.Items.Select(i => i.Label).Where(l => l.Length > 0).Distinct().ToList();
            // The callback copies changed settings into _settings. languageChanged uses |=, so a
            // change in any call is kept until the dialog closes.
            using var dialog = new Forms.Settings.SettingsForm(_settings, _service.History, labels, async changed =>
            {
                // Folder rules are captured before the copy so that the check below can detect a
                // change.
                var (wasCustom, prevDownload, prevComplete, prevLabelFolders) =
                    (_settings.UseDownloadDirectory, _settings.DownloadDirectory,
                     _settings.MoveCompletedDirectory, _settings.UseLabelFolders);
                // Languages are compared through Tr.Resolve rather than as raw setting values.
                var prevLanguage = Tr.Resolve(_settings.Language);

                // CopyFrom changes the shared _settings instance that ApplySettingsAsync and
                // ApplyUiSettings then read.
                _settings.CopyFrom(changed);
                languageChanged |= Tr.Resolve(_settings.Language) != prevLanguage;

                // If applying to the service fails, the error is logged and shown, but window
                // settings and the refresh still run.
                try
                {
                    await _service.ApplySettingsAsync();
                }
                catch (Exception ex)
                {
                    Log.Error(Tr.T("Не удалось применить настройки"), ex);
                    MessageBox.Show(this, ex.Message, "sTorrent", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                ApplyUiSettings();
                RefreshAll();

                // Tuple inequality compares element by element, so a change in any one of the four
                // folder settings logs the notice.
                if ((wasCustom, prevDownload, prevComplete, prevLabelFolders)
                    != (_settings.UseDownloadDirectory, _settings.DownloadDirectory,
                        _settings.MoveCompletedDirectory, _settings.UseLabelFolders))
                {
                    // Уже добавленные торренты автоматически не переносятся.
                    Log.Info(Tr.T("Правила папок изменены. Уже добавленные торренты остаются на месте; ") +
                             Tr.T("используйте «Переместить в папку метки», чтобы перенести их."));
                }
            });

            dialog.ShowDialog(this);
            // Settings are saved once the modal dialog closes, whatever button closed it.
            _settings.Save();

            if (languageChanged && MessageBox.Show(this,
                    Tr.T("Язык интерфейса сменится после перезапуска программы. Перезапустить сейчас?"),
                    "sTorrent", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // RestartRequested asks for a relaunch. _exitConfirmed skips the exit prompt, and
                // ExitApplication sets _exiting so the close is not turned into hide-to-tray.
                Program.RestartRequested = true;
                _exitConfirmed = true;
                ExitApplication();
            }
        }

        private static string AppTitle => "sTorrent " + Updates.AppVersion.Short;
    }
}
