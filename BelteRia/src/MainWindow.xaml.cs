/*
 * Runs a launcher window that lets the user pick one of three game choices, checks and repairs the
 * local client, updates the launcher itself and starts the chosen game. For GameChoice.Metin2, a
 * manifest of path, size and SHA-256 entries is loaded, from the remote URL first and then from a
 * local cache. Each file is hashed, and any mismatch is copied from a patch folder or downloaded
 * into a temp file, validated and then moved into place. The two archive choices hand manifest
 * loading, verification and repair to ArchiveGameInstaller, keeping its results in
 * _archiveManifest and _badArchiveParts. The _busy flag is shared by every long operation and
 * makes the selection, verify and repair paths return early while one is running.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows;

namespace BelteRia;

public partial class MainWindow : Window
{
    /// <summary>
    /// One client is shared by every request in the window: the update check, the package download,
    /// the remote manifest and the per-file patch downloads. The long timeout leaves room for large
    /// bodies.
    /// </summary>
    private static readonly HttpClient Http = new()
    {
        Timeout = TimeSpan.FromMinutes(30)
    };

    /// <summary>
    /// Read once in the constructor. Later code changes it in memory, and only LocateArchive_Click
    /// writes it back to disk.
    /// </summary>
    private readonly LauncherSettings _settings;
    private readonly string _settingsPath;
    private readonly string _manifestPath;
    private readonly string _baseDir = AppContext.BaseDirectory;
    private readonly ArchiveGameInstaller _archiveInstaller = new();
    /// <summary>
    /// Current file list for the GameChoice.Metin2 client. It is replaced by LoadManifest or
    /// LoadManifestAsync, and is empty when neither finds a usable document.
    /// </summary>
    private List<ManifestEntry> _manifest = new();
    /// <summary>
    /// Entries that failed the last VerifyClientAsync pass. Repair_Click consumes them, and an
    /// empty list makes it run verification first.
    /// </summary>
    private List<ManifestEntry> _lastBadFiles = new();
    /// <summary>
    /// Result of the last archive verification. It is cleared on every archive game switch and on
    /// verification failure, so a repair never reuses another game's manifest.
    /// </summary>
    private ArchiveGameManifest? _archiveManifest;
    private GameChoice? _selectedGame;
    /// <summary>
    /// Records which game _archiveManifest belongs to. RepairArchiveGameAsync compares it with
    /// _selectedGame before trusting the cached bad parts.
    /// </summary>
    private GameChoice? _archiveManifestGame;
    private List<ArchivePart> _badArchiveParts = new();
    /// <summary>
    /// Single guard against overlapping verify, repair and update runs. Each runner sets it and
    /// clears it in a finally block or an error path.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Set true in MainWindow_Loaded right after the startup update check starts. Because of this,
    /// selecting GameChoice.Metin2 later skips a second launcher update check.
    /// </summary>
    private bool _metin2Initialized;
    /// <summary>
    /// Created on the first Play of GameChoice.EchoOfSoul and kept for the window's lifetime. It is
    /// disposed only in OnClosing.
    /// </summary>
    private EchoWorldRelay? _echoWorldRelay;
    /// <summary>
    /// Last launched GameChoice.EchoOfSoul process. It stops a second launch and keeps the window
    /// from closing while the game runs.
    /// </summary>
    private Process? _echoGameProcess;

    private enum GameChoice
    {
        Metin2,
        EchoOfSoul,
        AuraKingdom
    }

    public MainWindow()
    {
        // The paths must be set before LoadSettings and LoadManifest, which read them. Both files
        // sit next to the executable.
        InitializeComponent();
        _settingsPath = Path.Combine(_baseDir, "launcher.settings.json");
        _manifestPath = Path.Combine(_baseDir, "manifest.json");
        _settings = LoadSettings();
        // ToString(3) shows only major.minor.build. A manifest with a Version value later
        // overwrites this text in LoadManifest.
        VersionText.Text = "Brarazo " + (Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "0.1.11");
        LoadManifest();
        RefreshLocalStatus();
        Loaded += MainWindow_Loaded;
    }

    private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // Play stays disabled until a game is chosen from the picker overlay.
        PlayButton.IsEnabled = false;
        GamePickerOverlay.Visibility = Visibility.Visible;
        // Marks the update check as done before it runs, so SelectMetin2_Click skips its own check
        // even if this one is still in progress.
        _metin2Initialized = true;
        await CheckLauncherUpdateAsync();
    }

    private async void SelectMetin2_Click(object sender, RoutedEventArgs e)
    {
        // Ignored while a verify, repair or update holds _busy, so the selected game cannot change
        // under a running operation.
        if (_busy)
            return;
        _selectedGame = GameChoice.Metin2;
        GamePickerOverlay.Visibility = Visibility.Collapsed;
        GameSwitchStrip.Visibility = Visibility.Visible;
        EosContentOverlay.Visibility = Visibility.Collapsed;
        AuraContentOverlay.Visibility = Visibility.Collapsed;
        ArchiveStatusOverlay.Visibility = Visibility.Collapsed;
        MetinRegisterButton.Visibility = Visibility.Visible;
        SelectedGameText.Text = "Metin2 • Brarazo";
        VerifyButton.IsEnabled = true;
        RepairButton.IsEnabled = true;

        RefreshLocalStatus();
        // RefreshLocalStatus enables Play whenever the executable exists. It is disabled again
        // here so Play waits for VerifyClientAsync to confirm the files.
        PlayButton.IsEnabled = false;

        if (!_metin2Initialized)
        {
            _metin2Initialized = true;
            // A true result means the updater was started and the application is shutting down, so
            // client verification is skipped.
            if (await CheckLauncherUpdateAsync())
                return;
        }

        // Enables Play only when every manifest entry matches.
        await VerifyClientAsync();
    }

    private void SelectEos_Click(object sender, RoutedEventArgs e)
    {
        if (_busy)
            return;
        _selectedGame = GameChoice.EchoOfSoul;
        // Drops any cached archive verification so the next repair verifies again against this
        // game's manifest.
        _archiveManifest = null;
        _badArchiveParts.Clear();
        _archiveManifestGame = null;
        GamePickerOverlay.Visibility = Visibility.Collapsed;
        GameSwitchStrip.Visibility = Visibility.Visible;
        EosContentOverlay.Visibility = Visibility.Visible;
        AuraContentOverlay.Visibility = Visibility.Collapsed;
        ArchiveStatusOverlay.Visibility = Visibility.Visible;
        MetinRegisterButton.Visibility = Visibility.Collapsed;
        ArchiveRegisterButton.Content = "CRIAR CONTA ECHO";
        ArchiveRegisterButton.Visibility = Visibility.Visible;
        LiveStatusOverlay.Visibility = Visibility.Collapsed;
        SelectedGameText.Text = "Echo of Soul • PT-BR";
        ArchiveTitleText.Text = "ECHO OF SOUL";
        ArchiveHelpText.Text = "O download instala o jogo na pasta indicada acima.";
        VerifyButton.IsEnabled = true;
        RepairButton.IsEnabled = true;
        // Sets the path, status and Play state from files on disk only. No network check happens
        // until Verify or Install is clicked.
        RefreshArchiveStatus();
    }

    private void SelectAura_Click(object sender, RoutedEventArgs e)
    {
        if (_busy)
            return;
        _selectedGame = GameChoice.AuraKingdom;
        // Same reset as SelectEos_Click, so nothing cached from the other archive game carries
        // over.
        _archiveManifest = null;
        _badArchiveParts.Clear();
        _archiveManifestGame = null;
        GamePickerOverlay.Visibility = Visibility.Collapsed;
        GameSwitchStrip.Visibility = Visibility.Visible;
        EosContentOverlay.Visibility = Visibility.Collapsed;
        AuraContentOverlay.Visibility = Visibility.Visible;
        ArchiveStatusOverlay.Visibility = Visibility.Visible;
        MetinRegisterButton.Visibility = Visibility.Collapsed;
        ArchiveRegisterButton.Content = "CRIAR CONTA AURA";
        ArchiveRegisterButton.Visibility = Visibility.Visible;
        LiveStatusOverlay.Visibility = Visibility.Collapsed;
        SelectedGameText.Text = "Aura Kingdom • Brarazo";
        ArchiveTitleText.Text = "AURA KINGDOM";
        ArchiveHelpText.Text = "O download instala o jogo na pasta indicada acima.";
        VerifyButton.IsEnabled = true;
        RepairButton.IsEnabled = true;
        RefreshArchiveStatus();
    }

    private void ChooseGame_Click(object sender, RoutedEventArgs e)
    {
        // Only reopens the picker. _selectedGame keeps its value until another game is picked.
        if (_busy)
            return;
        PlayButton.IsEnabled = false;
        GamePickerOverlay.Visibility = Visibility.Visible;
    }

    private void ArchiveRegister_Click(object sender, RoutedEventArgs e)
    {
        // With no archive game selected, the click does nothing.
        if (_selectedGame == GameChoice.EchoOfSoul)
        {
            var window = new EchoAccountWindow
            {
                Owner = this
            };
            window.ShowDialog();
        }
        else if (_selectedGame == GameChoice.AuraKingdom)
        {
            var window = new GameAccountWindow(GameAccountWindow.Game.Aura)
            {
                Owner = this
            };
            window.ShowDialog();
        }
    }

    private void MetinRegister_Click(object sender, RoutedEventArgs e)
    {
        // Does nothing unless GameChoice.Metin2 is the active choice.
        if (_selectedGame != GameChoice.Metin2)
            return;
        var window = new GameAccountWindow(GameAccountWindow.Game.Metin2)
        {
            Owner = this
        };
        window.ShowDialog();
    }

    private void LocateArchive_Click(object sender, RoutedEventArgs e)
    {
        // Any choice other than GameChoice.EchoOfSoul takes the game.bin branch.
        var isEos = _selectedGame == GameChoice.EchoOfSoul;
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = isEos ? "Selecione EOS.exe" : "Selecione game.bin",
            Filter = isEos ? "Echo of Soul (EOS.exe)|EOS.exe" : "Aura Kingdom (game.bin)|game.bin",
            FileName = isEos ? "EOS.exe" : "game.bin",
            CheckFileExists = true
        };
        if (dialog.ShowDialog(this) != true)
            return;
        var selectedDirectory = Path.GetDirectoryName(dialog.FileName);
        if (selectedDirectory == null)
            return;
        // The EOS executable must sit in a folder named System, compared without case. The game
        // root is that folder's parent. For example, picking D:\G\System\EOS.exe gives the root
        // D:\G.
        if (isEos && !Path.GetFileName(selectedDirectory).Equals("System", StringComparison.OrdinalIgnoreCase))
        {
            MessageBox.Show("Escolha EOS.exe dentro da pasta System do jogo.", "BRARAZO");
            return;
        }
        // The marker differs by game. For GameChoice.EchoOfSoul it is checked in the System
        // folder; for the other game it is checked in the chosen folder itself.
        var gameDirectory = isEos ? Directory.GetParent(selectedDirectory)!.FullName : selectedDirectory;
        var marker = isEos
            ? Path.Combine(selectedDirectory, "SBGameDataScript.u")
            : Path.Combine(gameDirectory, "connect.ini");
        if (!File.Exists(marker))
        {
            MessageBox.Show(isEos ? "O arquivo SBGameDataScript.u não foi localizado na pasta System." : "O arquivo connect.ini não foi localizado na pasta do Aura Kingdom.", "BRARAZO");
            return;
        }
        // Only one of the two directory settings changes, depending on which game the dialog was
        // opened for.
        if (isEos)
            _settings.EosGameDirectory = gameDirectory;
        else
            _settings.AuraGameDirectory = gameDirectory;
        try
        {
            // Rewrites the whole settings file with indented JSON. If the write fails, the
            // in-memory choice stays in effect for this session.
            File.WriteAllText(_settingsPath, JsonSerializer.Serialize(_settings, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch (Exception ex)
        {
            MessageBox.Show("Cliente selecionado para esta sessão, mas não foi possível salvar a escolha:\n" + ex.Message, "BRARAZO");
        }
        RefreshArchiveStatus();
    }

    private async void InstallArchive_Click(object sender, RoutedEventArgs e)
    {
        // Verifies first when no matching bad-part list is cached, then downloads only the parts
        // found missing or damaged.
        await RepairArchiveGameAsync();
    }

    /// <summary>
    /// Returns true only when a newer package was downloaded, validated and handed to the updater,
    /// and shutdown was requested. A missing URL, HTTP failure, incomplete document, non-newer
    /// version or exception all return false so startup continues.
    /// </summary>
    private async Task<bool> CheckLauncherUpdateAsync()
    {
        if (string.IsNullOrWhiteSpace(_settings.LauncherUpdateManifestUrl))
            return false;

        try
        {
            UpdateStatusText.Text = "Verificando atualização do launcher...";
            using var response = await Http.GetAsync(_settings.LauncherUpdateManifestUrl, HttpCompletionOption.ResponseHeadersRead);
            if (!response.IsSuccessStatusCode)
                return false;

            var json = await response.Content.ReadAsStringAsync();
            var doc = JsonSerializer.Deserialize<LauncherUpdateDocument>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            // All three fields are required. The SHA-256 value is needed later to accept the
            // downloaded package.
            if (doc == null || string.IsNullOrWhiteSpace(doc.Version) || string.IsNullOrWhiteSpace(doc.PackageUrl) || string.IsNullOrWhiteSpace(doc.Sha256))
                return false;

            var currentVersion = Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0, 0, 0);
            if (!Version.TryParse(doc.Version, out var availableVersion) || availableVersion <= currentVersion)
                return false;

            _busy = true;
            PlayButton.IsEnabled = false;
            FileStatusText.Text = "Atualizando launcher para " + doc.Version;
            UpdateProgress.Value = 0;

            // Each attempt downloads into its own new GUID-named subfolder under the temp path, so
            // earlier attempts never collide with it.
            var tempDir = Path.Combine(Path.GetTempPath(), "BelteRiaUpdate", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempDir);
            var packagePath = Path.Combine(tempDir, "BelteRia.zip");
            await DownloadLauncherPackageAsync(doc, packagePath);

            var updater = Path.Combine(_baseDir, "updater", "BelteRiaUpdater.exe");
            // Throwing here lands in the catch below, which clears _busy and lets the launcher
            // keep running on its current version.
            if (!File.Exists(updater))
                throw new FileNotFoundException("BelteRiaUpdater.exe não foi localizado.", updater);

            UpdateStatusText.Text = "Atualização validada. Reiniciando launcher...";
            var psi = new ProcessStartInfo
            {
                FileName = updater,
                WorkingDirectory = Path.GetDirectoryName(updater),
                UseShellExecute = true
            };
            // The updater receives, in order: this process id, the package path, the install
            // folder without a trailing separator, and the executable name to restart.
            psi.ArgumentList.Add(Environment.ProcessId.ToString());
            psi.ArgumentList.Add(packagePath);
            psi.ArgumentList.Add(_baseDir.TrimEnd(Path.DirectorySeparatorChar));
            psi.ArgumentList.Add("BelteRia.exe");
            Process.Start(psi);
            // Shutdown right after starting the updater frees the install folder for replacement.
            Application.Current.Shutdown();
            return true;
        }
        catch (Exception ex)
        {
            // Clears _busy in case the failure came after the download began. Play is not
            // re-enabled here.
            _busy = false;
            UpdateStatusText.Text = "Atualização do launcher indisponível; continuando. (" + ex.Message + ")";
            return false;
        }
    }

    private async Task DownloadLauncherPackageAsync(LauncherUpdateDocument doc, string destination)
    {
        using var response = await Http.GetAsync(doc.PackageUrl, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();
        // The size from the update document is preferred; without it, Content-Length is used. When
        // both are missing, expected is 0 and the percentage stays where it was while only the MB
        // counters change.
        var expected = doc.Size > 0 ? doc.Size : response.Content.Headers.ContentLength ?? 0;
        await using var input = await response.Content.ReadAsStreamAsync();
        await using (var output = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.None, 1024 * 1024, FileOptions.Asynchronous | FileOptions.SequentialScan))
        {
            var buffer = new byte[1024 * 1024];
            long received = 0;
            var stopwatch = Stopwatch.StartNew();
            while (true)
            {
                var read = await input.ReadAsync(buffer);
                if (read == 0)
                    break;
                await output.WriteAsync(buffer.AsMemory(0, read));
                received += read;
                if (expected > 0)
                    UpdateProgress.Value = Math.Min(100, received * 100.0 / expected);
                var mb = received / 1024.0 / 1024.0;
                var total = expected / 1024.0 / 1024.0;
                var speed = stopwatch.Elapsed.TotalSeconds > 0 ? mb / stopwatch.Elapsed.TotalSeconds : 0;
                UpdateStatusText.Text = expected > 0
                    ? $"Atualizando launcher • {mb:0.0}/{total:0.0} MB • {speed:0.0} MB/s"
                    : $"Atualizando launcher • {mb:0.0} MB • {speed:0.0} MB/s";
            }
            // The output stream is closed by the end of this block, before the size and hash are
            // read back from disk.
            await output.FlushAsync();
        }

        var fileInfo = new FileInfo(destination);
        // The size check runs only when the document gave a size. The SHA-256 comparison below
        // always runs and ignores case.
        if (doc.Size > 0 && fileInfo.Length != doc.Size)
            throw new InvalidDataException($"Pacote do launcher com tamanho inválido: {fileInfo.Length} bytes.");
        var hash = await ComputeSha256Async(destination);
        if (!hash.Equals(doc.Sha256, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("SHA256 do pacote do launcher não confere.");
        UpdateProgress.Value = 100;
    }

    private string GameDir
    {
        get
        {
            // An empty setting or "." means the launcher folder itself. The trailing separator is
            // trimmed so later root comparisons add exactly one.
            if (string.IsNullOrWhiteSpace(_settings.GameDirectory) || _settings.GameDirectory == ".")
                return _baseDir.TrimEnd(Path.DirectorySeparatorChar);
            if (Path.IsPathRooted(_settings.GameDirectory))
            {
                var absolute = Path.GetFullPath(_settings.GameDirectory);
                // Recuperação: se o caminho salvo na configuração não existir mais
                // (ex.: launcher instalado em outra pasta/drive), usa a pasta atual
                // em vez de apontar "cliente Metin2 não localizado" para lugar nenhum.
                return Directory.Exists(absolute)
                    ? absolute
                    : _baseDir.TrimEnd(Path.DirectorySeparatorChar);
            }
            // Relative settings resolve against the launcher folder. For example, "client" with
            // base X\ becomes X\client.
            return Path.GetFullPath(Path.Combine(_baseDir, _settings.GameDirectory));
        }
    }

    private string GameExe => Path.Combine(GameDir, _settings.GameExe);

    /// <summary>
    /// Unlike GameDir, there is no empty-setting or missing-folder fallback. An empty relative
    /// value resolves to the launcher folder through GetFullPath.
    /// </summary>
    private string EosGameDir
    {
        get
        {
            return Path.IsPathRooted(_settings.EosGameDirectory)
                ? Path.GetFullPath(_settings.EosGameDirectory)
                : Path.GetFullPath(Path.Combine(_baseDir, _settings.EosGameDirectory));
        }
    }

    private string EosExe => Path.Combine(EosGameDir, _settings.EosGameExe);

    private string AuraGameDir { get { return Path.IsPathRooted(_settings.AuraGameDirectory) ? Path.GetFullPath(_settings.AuraGameDirectory) : Path.GetFullPath(Path.Combine(_baseDir, _settings.AuraGameDirectory)); } }
    private string AuraExe => Path.Combine(AuraGameDir, _settings.AuraGameExe);
    private bool IsArchiveGame => _selectedGame is GameChoice.EchoOfSoul or GameChoice.AuraKingdom;
    /// <summary>
    /// Any non-EchoOfSoul choice maps to the second archive game, so callers check IsArchiveGame
    /// before relying on these selectors.
    /// </summary>
    private string SelectedArchiveGameDir => _selectedGame == GameChoice.EchoOfSoul ? EosGameDir : AuraGameDir;
    /// <summary>
    /// The key names the cached manifest file "&lt;key&gt;-manifest.json" and is also passed to
    /// ArchiveGameInstaller.LoadManifestAsync.
    /// </summary>
    private string SelectedArchiveGameKey => _selectedGame == GameChoice.EchoOfSoul ? "echo" : "aura";
    private string SelectedArchiveManifestUrl { get { return _selectedGame == GameChoice.EchoOfSoul ? _settings.EosManifestUrl : _settings.AuraManifestUrl; } }
    private string SelectedArchiveBaseUrl { get { return _selectedGame == GameChoice.EchoOfSoul ? _settings.EosPatchBaseUrl : _settings.AuraPatchBaseUrl; } }

    private void RefreshArchiveStatus()
    {
        try
        {
            var isEos = _selectedGame == GameChoice.EchoOfSoul;
            var directory = isEos ? EosGameDir : AuraGameDir;
            // A client counts as present only when both the executable and the marker file exist.
            // Each one alone leaves Play disabled and the button labelled for download.
            var executable = File.Exists(isEos ? EosExe : AuraExe);
            var marker = File.Exists(isEos ? Path.Combine(directory, "System", "SBGameDataScript.u") : Path.Combine(directory, "connect.ini"));
            ArchivePathText.Text = directory;
            // The GameChoice.EchoOfSoul text comes from settings, while the other game shows a
            // fixed literal.
            ArchiveConnectionText.Text = isEos ? _settings.EosHost + "  •  login " + _settings.EosLoginHost : "203.0.113.10:6543";
            ArchiveStatusText.Text = executable && marker ? "CLIENTE LOCALIZADO" : "AINDA NÃO INSTALADO";
            ArchiveInstallButton.Content = executable && marker ? "VERIFICAR E REPARAR" : "BAIXAR JOGO";
            ArchiveProgressText.Text = executable && marker ? "Cliente encontrado. Verifique os arquivos se necessário." : "Clique BAIXAR JOGO para instalar automaticamente.";
            ArchiveStatusText.Foreground = executable && marker ? System.Windows.Media.Brushes.LightGreen : System.Windows.Media.Brushes.OrangeRed;
            PlayButton.IsEnabled = executable && marker;
        }
        catch (Exception ex)
        {
            // Path resolution can throw on malformed settings values, and the message is shown in
            // place of the path.
            ArchiveStatusText.Text = "CONFIGURAÇÃO INVÁLIDA";
            ArchivePathText.Text = ex.Message;
            PlayButton.IsEnabled = false;
        }
    }

    private LauncherSettings LoadSettings()
    {
        try
        {
            // A missing file, a literal JSON null or an unreadable file all end with default
            // settings. Only the read failure shows a message.
            if (File.Exists(_settingsPath))
                return JsonSerializer.Deserialize<LauncherSettings>(File.ReadAllText(_settingsPath), new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new LauncherSettings();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Falha ao ler launcher.settings.json:\n" + ex.Message, "BRARAZO");
        }
        return new LauncherSettings();
    }

    private void LoadManifest()
    {
        try
        {
            if (!File.Exists(_manifestPath))
                return;
            var doc = JsonSerializer.Deserialize<ManifestDocument>(File.ReadAllText(_manifestPath), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            // A document without Files leaves an empty manifest, which VerifyClientAsync reports
            // as missing.
            _manifest = doc?.Files ?? new List<ManifestEntry>();
            if (!string.IsNullOrWhiteSpace(doc?.Version))
                VersionText.Text = doc.Version;
        }
        catch (Exception ex)
        {
            UpdateStatusText.Text = "Manifest inválido: " + ex.Message;
        }
    }

    private async Task LoadManifestAsync()
    {
        // Manifest embutido continua como fallback, mas a fonte oficial é
        // o arquivo remoto. Isso permite atualizar o cliente sem recompilar
        // o launcher toda vez que um arquivo/hash muda.
        if (string.IsNullOrWhiteSpace(_settings.ManifestUrl))
        {
            // With no remote URL configured, the local manifest.json is the only source.
            LoadManifest();
            return;
        }

        try
        {
            UpdateStatusText.Text = "Consultando atualização online...";
            using var response = await Http.GetAsync(_settings.ManifestUrl, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();

            var json = await response.Content.ReadAsStringAsync();
            var doc = JsonSerializer.Deserialize<ManifestDocument>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            // An empty remote list is treated as a failure, so the catch falls back to the cached
            // file instead of verifying nothing.
            if (doc?.Files == null || doc.Files.Count == 0)
                throw new InvalidDataException("Manifest online vazio.");

            // The fresh list is kept in memory even if the cache write below fails.
            _manifest = doc.Files;

            // Cache local: se a internet cair depois, ainda pode usar o manifest recebido.
            // A cache that cannot be written does not replace the fresh manifest with the old one.
            try
            {
                var tmpManifest = _manifestPath + ".tmp";
                // Writing to a .tmp file and then moving it over the cache means a failed write
                // leaves the previous cache file whole.
                await File.WriteAllTextAsync(tmpManifest, json);
                File.Move(tmpManifest, _manifestPath, true);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }

            if (!string.IsNullOrWhiteSpace(doc.Version))
                VersionText.Text = doc.Version;
        }
        catch (Exception ex)
        {
            // Offline ou servidor indisponível: usa o manifest local.
            LoadManifest();
            // LoadManifest may still leave zero entries. The status text tells the two cases
            // apart, and VerifyClientAsync then stops on the empty list.
            UpdateStatusText.Text = _manifest.Count > 0
                ? "Manifest online indisponível; usando cache local. (" + ex.Message + ")"
                : "Manifest online indisponível. (" + ex.Message + ")";
        }
    }

    private void RefreshLocalStatus()
    {
        // This is a presence check only. Play follows the executable alone, while the "located"
        // text also needs the pack folder.
        var exe = File.Exists(GameExe);
        var pack = Directory.Exists(Path.Combine(GameDir, "pack"));
        FileStatusText.Text = exe && pack ? $"Cliente localizado • {_manifest.Count} arquivos no manifest" : "Cliente incompleto";
        ServerStatus.Text = exe ? "CLIENTE BRARAZO — PRONTO" : "CLIENTE NÃO LOCALIZADO";
        PlayButton.IsEnabled = exe;
    }

    private async void Verify_Click(object sender, RoutedEventArgs e)
    {
        // Dispatches on the current selection. With no game selected, this takes the
        // GameChoice.Metin2 path.
        if (IsArchiveGame) await VerifyArchiveGameAsync(); else await VerifyClientAsync();
    }

    /// <summary>
    /// Returns true only when the installer finds no bad parts. In that case Play is enabled,
    /// otherwise it stays disabled. The finally block re-enables the three action buttons in every
    /// outcome.
    /// </summary>
    private async Task<bool> VerifyArchiveGameAsync()
    {
        if (_busy || !IsArchiveGame) return false;
        _busy = true; VerifyButton.IsEnabled = RepairButton.IsEnabled = ArchiveInstallButton.IsEnabled = PlayButton.IsEnabled = false;
        ArchiveStatusText.Text = "VERIFICANDO"; ArchiveProgressBar.Value = 0; ArchiveProgressText.Text = "Consultando manifesto do jogo...";
        try
        {
            var key = SelectedArchiveGameKey;
            var manifestPath = Path.Combine(_baseDir, key + "-manifest.json");
            _archiveManifest = await _archiveInstaller.LoadManifestAsync(SelectedArchiveManifestUrl, manifestPath, key);
            // Tagging the manifest with its game lets RepairArchiveGameAsync reject a stale cache
            // after a switch.
            _archiveManifestGame = _selectedGame;
            // Progress<T> posts callbacks to the UI context it was created on, so the installer's
            // reports can update controls directly.
            var progress = new Progress<ArchiveGameProgress>(item => { ArchiveProgressBar.Value = item.Percent; ArchiveProgressText.Text = item.Status; });
            _badArchiveParts = await _archiveInstaller.VerifyAsync(_archiveManifest, SelectedArchiveGameDir, progress);
            if (_badArchiveParts.Count == 0)
            {
                ArchiveStatusText.Text = "CLIENTE ÍNTEGRO";
                ArchiveProgressText.Text = "Todos os arquivos conferidos.";
                ArchiveProgressBar.Value = 100;
                PlayButton.IsEnabled = true;
                return true;
            }
            ArchiveStatusText.Text = "REPARO NECESSÁRIO";
            // The total is the sum of the bad parts' sizes in GiB. For example, parts of 1.5 GiB
            // and 0.5 GiB show 2.0 GB.
            var gb = _badArchiveParts.Sum(part => part.Size) / 1024.0 / 1024.0 / 1024.0;
            ArchiveProgressText.Text = $"{_badArchiveParts.Count} pacote(s), {gb:0.0} GB. Clique BAIXAR JOGO ou REPARAR.";
            return false;
        }
        catch (Exception ex)
        {
            // Clearing the cache makes the next repair verify again instead of acting on a partial
            // result.
            _archiveManifest = null;
            _badArchiveParts.Clear();
            ArchiveStatusText.Text = "FALHA NA VERIFICAÇÃO";
            ArchiveProgressText.Text = ex.Message;
            return false;
        }
        finally { _busy = false; VerifyButton.IsEnabled = RepairButton.IsEnabled = ArchiveInstallButton.IsEnabled = true; }
    }

    private async Task RepairArchiveGameAsync()
    {
        if (_busy || !IsArchiveGame) return;
        // Verifies again when there is no cache, the cache belongs to the other game, or no bad
        // parts are listed. If verification passes or fails, nothing is downloaded.
        if (_archiveManifest == null || _archiveManifestGame != _selectedGame || _badArchiveParts.Count == 0)
        {
            // VerifyArchiveGameAsync clears _busy in its finally block, so the lines below can
            // take it again.
            if (await VerifyArchiveGameAsync() || _archiveManifest == null || _badArchiveParts.Count == 0) return;
        }
        _busy = true; VerifyButton.IsEnabled = RepairButton.IsEnabled = ArchiveInstallButton.IsEnabled = PlayButton.IsEnabled = false;
        ArchiveStatusText.Text = "BAIXANDO CLIENTE"; ArchiveProgressBar.Value = 0; ArchiveProgressText.Text = "Iniciando download dos pacotes...";
        try
        {
            // Reports with a zero percent change only the text, so the bar does not drop back to
            // empty between parts.
            var progress = new Progress<ArchiveGameProgress>(item => { if (item.Percent > 0) ArchiveProgressBar.Value = item.Percent; ArchiveProgressText.Text = item.Status; });
            await _archiveInstaller.RepairAsync(_badArchiveParts, SelectedArchiveBaseUrl, SelectedArchiveGameDir, progress);
            // RefreshArchiveStatus enables Play from the files on disk before the final status
            // texts are written.
            _badArchiveParts.Clear(); RefreshArchiveStatus(); ArchiveStatusText.Text = "CLIENTE INSTALADO"; ArchiveProgressBar.Value = 100; ArchiveProgressText.Text = "Instalação concluída. Clique JOGAR ou VERIFICAR.";
        }
        catch (Exception ex) { ArchiveStatusText.Text = "FALHA NO REPARO"; ArchiveProgressText.Text = ex.Message; }
        finally { _busy = false; VerifyButton.IsEnabled = RepairButton.IsEnabled = ArchiveInstallButton.IsEnabled = true; }
    }

    /// <summary>
    /// Returns true only when every manifest entry exists with the expected size and SHA-256. The
    /// bad entries are kept in _lastBadFiles for Repair_Click. An exception from loading or hashing
    /// propagates after _busy is cleared.
    /// </summary>
    private async Task<bool> VerifyClientAsync()
    {
        if (_busy)
            return false;
        _busy = true;
        LiveStatusOverlay.Visibility = Visibility.Visible;
        try
        {
            await LoadManifestAsync();
            // With an empty manifest the method returns early, leaving the live overlay visible
            // and Play untouched.
            if (_manifest.Count == 0)
            {
                UpdateStatusText.Text = "Manifest não encontrado ou vazio.";
                FileStatusText.Text = "Sem manifest";
                return false;
            }

            PlayButton.IsEnabled = false;
            UpdateProgress.Value = 0;
            UpdateStatusText.Text = "Verificando integridade...";
            FileStatusText.Text = "Verificando...";
            var ok = 0;
            var bad = new List<ManifestEntry>();
            for (var i = 0; i < _manifest.Count; i++)
            {
                var entry = _manifest[i];
                var path = GetDestinationPath(entry);
                var good = false;
                if (File.Exists(path))
                {
                    var info = new FileInfo(path);
                    // The size is compared first, so files of the wrong length are marked bad
                    // without being hashed.
                    if (info.Length == entry.Size)
                    {
                        var actual = await ComputeSha256Async(path);
                        good = actual.Equals(entry.Sha256, StringComparison.OrdinalIgnoreCase);
                    }
                }
                if (good)
                    ok++;
                else
                    bad.Add(entry);
                // Progress is per file, not per byte. For example, after the 3rd of 12 entries the
                // bar shows 25.
                UpdateProgress.Value = (i + 1) * 100.0 / _manifest.Count;
                UpdateStatusText.Text = $"Verificando {i + 1}/{_manifest.Count} • problemas: {bad.Count}";
            }

            _lastBadFiles = bad;
            if (bad.Count == 0)
            {
                FileStatusText.Text = $"Íntegro • {ok}/{_manifest.Count} arquivos";
                UpdateStatusText.Text = "Cliente verificado — nenhum arquivo corrompido.";
                // Even with all files intact, Play depends on the executable itself being present.
                PlayButton.IsEnabled = File.Exists(GameExe);
                LiveStatusOverlay.Visibility = Visibility.Collapsed;
                return true;
            }
            else
            {
                FileStatusText.Text = $"{bad.Count} arquivo(s) ausente(s) ou alterado(s)";
                UpdateStatusText.Text = $"Verificação concluída — {bad.Count} problema(s). Use REPARAR.";
                PlayButton.IsEnabled = false;
                return false;
            }
        }
        finally
        {
            _busy = false;
        }
    }

    private async void Repair_Click(object sender, RoutedEventArgs e)
    {
        if (IsArchiveGame)
        {
            await RepairArchiveGameAsync();
            return;
        }
        if (_busy)
            return;
        if (_lastBadFiles.Count == 0)
        {
            // Re-verifies when there is nothing queued. It stops if the client is intact or
            // verification still found nothing to fix.
            if (await VerifyClientAsync() || _lastBadFiles.Count == 0)
                return;
        }
        // Either a local patch folder or a base URL must be set. When both are set, the local
        // folder wins for every file.
        if (string.IsNullOrWhiteSpace(_settings.PatchSourceDirectory) && string.IsNullOrWhiteSpace(_settings.PatchBaseUrl))
        {
            MessageBox.Show("A fonte de reparo não está configurada.", "BRARAZO");
            return;
        }
        _busy = true;
        LiveStatusOverlay.Visibility = Visibility.Visible;
        PlayButton.IsEnabled = false;
        try
        {
            // The total of all bad files' sizes drives one bar across all files. For example, 100
            // MB and 300 MB files give 400 MB, so 150 MB into the second file shows 62.5%.
            var totalBytes = _lastBadFiles.Sum(f => Math.Max(0L, f.Size));
            long completedBytes = 0;
            var repaired = 0;
            foreach (var entry in _lastBadFiles)
            {
                var destination = GetDestinationPath(entry);
                // Creates missing parent folders for entries whose directories were deleted.
                Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
                try
                {
                    if (!string.IsNullOrWhiteSpace(_settings.PatchSourceDirectory))
                    {
                        var source = Path.Combine(_settings.PatchSourceDirectory, entry.Path.Replace('/', Path.DirectorySeparatorChar));
                        if (!File.Exists(source))
                            throw new FileNotFoundException("Arquivo não encontrado na fonte de patch.", source);
                        await CopyLocalFileSafelyAsync(source, destination, entry, completedBytes, totalBytes);
                    }
                    else
                    {
                        await DownloadFileSafelyAsync(entry, destination, completedBytes, totalBytes);
                    }
                    // The manifest size is added after each file, not the bytes read, so the next
                    // file's bar starts from the planned offset.
                    completedBytes += entry.Size;
                    repaired++;
                }
                catch (Exception innerEx)
                {
                    UpdateStatusText.Text = "Falha reparando " + entry.Path + ": " + innerEx.Message;
                    // The first failure ends the loop. Files already replaced stay in place,
                    // _lastBadFiles stays unchanged, and the re-verification below is skipped.
                    return;
                }
            }
            UpdateProgress.Value = 100;
            UpdateStatusText.Text = $"Reparo concluído — {repaired} arquivo(s). Validando novamente...";
            _lastBadFiles.Clear();
        }
        finally
        {
            _busy = false;
        }
        // Runs after _busy is released because VerifyClientAsync returns early while it is set.
        // This call recomputes _lastBadFiles from disk.
        await VerifyClientAsync();
    }

    private async Task DownloadFileSafelyAsync(ManifestEntry entry, string destination, long completedBytes, long totalBytes)
    {
        var url = entry.Path.Replace('\\', '/');
        // Backslashes become URL slashes and one slash joins base and path. For example, base
        // ".../patch/" with "pack\a.eix" gives ".../patch/pack/a.eix".
        var source = _settings.PatchBaseUrl.TrimEnd('/') + "/" + url;
        var temp = destination + ".brarazo.tmp";
        // A leftover temp file from an earlier interrupted run is removed first. The finally block
        // removes this run's temp file unless it was already moved.
        TryDelete(temp);
        try
        {
            using var response = await Http.GetAsync(source, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();
            await using var input = await response.Content.ReadAsStreamAsync();
            await using (var output = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None, 1024 * 1024, FileOptions.Asynchronous | FileOptions.SequentialScan))
            {
                var buffer = new byte[1024 * 1024];
                long fileBytes = 0;
                var sw = Stopwatch.StartNew();
                while (true)
                {
                    var read = await input.ReadAsync(buffer);
                    if (read == 0) break;
                    await output.WriteAsync(buffer.AsMemory(0, read));
                    fileBytes += read;
                    UpdateDownloadProgress(entry, fileBytes, completedBytes, totalBytes, sw.Elapsed.TotalSeconds);
                }
                await output.FlushAsync();
            }
            await ValidateDownloadedFileAsync(temp, entry);
            // The destination is overwritten only after the temp file passes size and hash checks,
            // so a failed download keeps the old file.
            ReplaceFileAtomically(temp, destination);
        }
        finally { TryDelete(temp); }
    }

    /// <summary>
    /// Same temp, validate and move sequence as DownloadFileSafelyAsync, reading from the patch
    /// folder instead of HTTP.
    /// </summary>
    private async Task CopyLocalFileSafelyAsync(string source, string destination, ManifestEntry entry, long completedBytes, long totalBytes)
    {
        var temp = destination + ".brarazo.tmp";
        TryDelete(temp);
        try
        {
            await using (var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read, 1024 * 1024, FileOptions.Asynchronous | FileOptions.SequentialScan))
            await using (var output = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None, 1024 * 1024, FileOptions.Asynchronous | FileOptions.SequentialScan))
            {
                var buffer = new byte[1024 * 1024];
                long fileBytes = 0;
                var sw = Stopwatch.StartNew();
                while (true)
                {
                    var read = await input.ReadAsync(buffer);
                    if (read == 0) break;
                    await output.WriteAsync(buffer.AsMemory(0, read));
                    fileBytes += read;
                    UpdateDownloadProgress(entry, fileBytes, completedBytes, totalBytes, sw.Elapsed.TotalSeconds);
                }
                await output.FlushAsync();
            }
            await ValidateDownloadedFileAsync(temp, entry);
            ReplaceFileAtomically(temp, destination);
        }
        finally { TryDelete(temp); }
    }

    /// <summary>
    /// The bar uses the byte offset across all files being repaired, while the text shows only the
    /// current file's MB and its average speed since that file started.
    /// </summary>
    private void UpdateDownloadProgress(ManifestEntry entry, long fileBytes, long completedBytes, long totalBytes, double elapsedSeconds)
    {
        var done = completedBytes + fileBytes;
        // A zero total, for example when every entry reports size 0, leaves the bar at 0 instead
        // of dividing by zero.
        UpdateProgress.Value = totalBytes > 0 ? Math.Min(100, done * 100.0 / totalBytes) : 0;
        var fileMb = fileBytes / 1024.0 / 1024.0;
        var totalMb = entry.Size / 1024.0 / 1024.0;
        var speed = elapsedSeconds > 0 ? fileMb / elapsedSeconds : 0;
        UpdateStatusText.Text = $"{entry.Path} • {fileMb:0.0}/{totalMb:0.0} MB • {speed:0.0} MB/s";
    }

    private async Task ValidateDownloadedFileAsync(string tempPath, ManifestEntry entry)
    {
        var info = new FileInfo(tempPath);
        // The length is checked first so a short or oversized file fails without being hashed.
        if (info.Length != entry.Size)
            throw new InvalidDataException($"Tamanho inválido. Esperado {entry.Size}, recebido {info.Length} bytes.");
        var hash = await ComputeSha256Async(tempPath);
        if (!hash.Equals(entry.Sha256, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("SHA256 do arquivo baixado não confere com o manifest.");
    }

    private static void ReplaceFileAtomically(string temp, string destination)
    {
        // Overwrites any existing destination in one move.
        File.Move(temp, destination, overwrite: true);
    }

    private string GetDestinationPath(ManifestEntry entry)
    {
        // Leading separators are stripped so an entry such as "/pack/x" stays relative instead of
        // replacing GameDir in Path.Combine.
        var relative = entry.Path.Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
        var root = Path.GetFullPath(GameDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        var full = Path.GetFullPath(Path.Combine(GameDir, relative));
        // The resolved path must start with GameDir plus a separator, compared without case. An
        // entry such as "../x" resolves outside the folder and throws.
        if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Caminho inválido no manifest: " + entry.Path);
        return full;
    }

    private static void TryDelete(string path)
    {
        // Every deletion error is ignored, because a leftover temp file is deleted again on the
        // next attempt.
        try { if (File.Exists(path)) File.Delete(path); } catch { }
    }

    private async Task<string> ComputeSha256Async(string path)
    {
        await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 1024 * 1024, FileOptions.Asynchronous | FileOptions.SequentialScan);
        var hash = await SHA256.HashDataAsync(stream);
        // Returns 64 lowercase hex characters. Every comparison also ignores case.
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    private void Play_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedGame == GameChoice.EchoOfSoul)
        {
            // Refreshing first makes the file check current, so a client removed since selection
            // is not launched.
            RefreshArchiveStatus();
            if (!PlayButton.IsEnabled)
                return;
            // Only one GameChoice.EchoOfSoul process is launched at a time. Clicks while it runs
            // are ignored.
            if (_echoGameProcess is { HasExited: false })
                return;
            // A false result means the relay could not start and the user was already told, so the
            // game is not launched.
            if (!EnsureEchoWorldRelay())
                return;
            // Each setting goes in as a separate KEY=value argument. ArgumentList quotes a value
            // only when needed.
            var startInfo = new ProcessStartInfo { FileName = EosExe, WorkingDirectory = EosGameDir, UseShellExecute = false };
            startInfo.ArgumentList.Add("HOST=" + _settings.EosHost);
            startInfo.ArgumentList.Add("LOGINHOST=" + _settings.EosLoginHost);
            startInfo.ArgumentList.Add("BTSERVER=" + _settings.EosBtServer);
            startInfo.ArgumentList.Add("VERSION=" + _settings.EosVersion);
            _echoGameProcess = Process.Start(startInfo);
            return;
        }
        if (_selectedGame == GameChoice.AuraKingdom)
        {
            RefreshArchiveStatus();
            if (!PlayButton.IsEnabled)
                return;
            Process.Start(new ProcessStartInfo { FileName = AuraExe, WorkingDirectory = AuraGameDir, UseShellExecute = false });
            return;
        }
        // With no game selected, the picker is reopened instead of launching anything.
        if (_selectedGame != GameChoice.Metin2)
        {
            GamePickerOverlay.Visibility = Visibility.Visible;
            return;
        }
        if (!File.Exists(GameExe))
        {
            MessageBox.Show("Metin2_Release.exe não foi localizado.", "BRARAZO");
            return;
        }
        Process.Start(new ProcessStartInfo
        {
            FileName = GameExe,
            Arguments = "-SERVICE",
            WorkingDirectory = GameDir,
            UseShellExecute = true
        });
    }

    private bool EnsureEchoWorldRelay()
    {
        if (_echoWorldRelay != null)
            return true;
        // Only the part before the first colon is kept, so "host:port" yields the host.
        var host = _settings.EosHost.Split(':')[0];
        // A loopback IP host needs no relay, and the launch goes ahead without one. Host names are
        // not resolved here and always get a relay.
        if (IPAddress.TryParse(host, out var remoteAddress) && IPAddress.IsLoopback(remoteAddress))
            return true;
        try
        {
            _echoWorldRelay = new EchoWorldRelay(host, 7476);
            return true;
        }
        catch (SocketException ex) when (ex.SocketErrorCode == SocketError.AddressAlreadyInUse && Process.GetProcessesByName("SBServer").Length > 0)
        {
            return true;
        }
        catch (Exception ex)
        {
            MessageBox.Show("Não foi possível preparar a conexão do Echo na porta 7476: " + ex.Message, "BRARAZO");
            return false;
        }
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // While the relay exists and the launched game still runs, closing is cancelled and the
        // window is minimized, keeping the relay alive.
        if (_echoWorldRelay != null && _echoGameProcess is { HasExited: false })
        {
            e.Cancel = true;
            WindowState = WindowState.Minimized;
            return;
        }
        // Otherwise the relay, if any, is disposed before the window closes.
        _echoWorldRelay?.Dispose();
        base.OnClosing(e);
    }
    private void TitleBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
        {
            // DragMove is called only while the left button is down, since it needs a pressed
            // button to start a drag.
            DragMove();
        }
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Config_Click(object sender, RoutedEventArgs e)
    {
        // For archive games, only a message is shown. The config.exe lookup below applies only to
        // the GameChoice.Metin2 folder.
        if (IsArchiveGame)
        {
            MessageBox.Show("As configurações ficam dentro da pasta do jogo.", "BRARAZO");
            return;
        }
        var cfg = Path.Combine(GameDir, "config.exe");
        if (File.Exists(cfg))
        {
            Process.Start(new ProcessStartInfo(cfg) { WorkingDirectory = GameDir, UseShellExecute = true });
            return;
        }
        MessageBox.Show("config.exe não foi localizado.", "BRARAZO");
    }

    private void Site_Click(object sender, RoutedEventArgs e)
    {
        // Any choice other than the two archive games, including none, uses the general site URL.
        var url = _selectedGame switch
        {
            GameChoice.EchoOfSoul => _settings.EosSiteUrl,
            GameChoice.AuraKingdom => _settings.AuraSiteUrl,
            _ => _settings.SiteUrl
        };
        if (!string.IsNullOrWhiteSpace(url))
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            return;
        }
        // An empty URL shows a message only for archive games. For the general site it does
        // nothing.
        if (IsArchiveGame)
            MessageBox.Show("O site deste jogo ainda não está configurado.", "BRARAZO");
    }

    private void Discord_Click(object sender, RoutedEventArgs e)
    {
        // Chosen the same way as in Site_Click, but an empty URL always shows a message here.
        var url = _selectedGame switch
        {
            GameChoice.EchoOfSoul => _settings.EosDiscordUrl,
            GameChoice.AuraKingdom => _settings.AuraDiscordUrl,
            _ => _settings.DiscordUrl
        };
        if (string.IsNullOrWhiteSpace(url))
        {
            MessageBox.Show("Link do Discord ainda não configurado para este jogo.", "BRARAZO");
            return;
        }
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }
}
