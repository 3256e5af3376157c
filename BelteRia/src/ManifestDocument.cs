using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BelteRia;

/// <summary>
/// Every property starts non-null, so a document that omits fields still yields empty strings and
/// an empty file list.
/// </summary>
public sealed class ManifestDocument
{
    public string Version { get; set; } = "";
    public string GeneratedAtUtc { get; set; } = "";
    public List<ManifestEntry> Files { get; set; } = new();
}

/// <summary>
/// One file of a manifest: Path is relative to the game folder with '/' separators, Sha256 is hex.
/// </summary>
public sealed class ManifestEntry
{
    public string Path { get; set; } = "";
    public long Size { get; set; }
    public string Sha256 { get; set; } = "";
}

/// <summary>
/// The document at LauncherUpdateManifestUrl, describing the newest launcher package.
/// </summary>
public sealed class LauncherUpdateDocument
{
    public string Version { get; set; } = "";
    public string PackageUrl { get; set; } = "";
    public string Sha256 { get; set; } = "";
    public long Size { get; set; }
}

/// <summary>
/// The per-game document at EosManifestUrl or AuraManifestUrl. Game is the key ("echo" or "aura")
/// of the game it belongs to.
/// </summary>
public sealed class ArchiveGameManifest
{
    public string Game { get; set; } = "";
    public string Version { get; set; } = "";
    public List<ArchivePart> Parts { get; set; } = new();
}

/// <summary>
/// One zip package of a client: Path is relative to the game's patch base URL, Size and Sha256 are
/// those of the zip, and Files lists what it unpacks to, relative to the game folder.
/// </summary>
public sealed class ArchivePart
{
    public string Path { get; set; } = "";
    public long Size { get; set; }
    public string Sha256 { get; set; } = "";
    public List<ManifestEntry> Files { get; set; } = new();
}

/// <summary>
/// Percent runs from 0 to 100; a report with Percent 0 is a stage with no percentage of its own.
/// </summary>
public sealed record ArchiveGameProgress(double Percent, string Status);

/// <summary>
/// Verifies, downloads and unpacks the zip parts of the archive games (Echo of Soul, Aura Kingdom).
/// </summary>
public sealed class ArchiveGameInstaller
{
    private static readonly HttpClient Http = new()
    {
        Timeout = TimeSpan.FromMinutes(30)
    };

    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    public async Task<ArchiveGameManifest> LoadManifestAsync(string manifestUrl, string cachePath, string gameKey)
    {
        var failure = "endereço não configurado";
        if (!string.IsNullOrWhiteSpace(manifestUrl))
        {
            try
            {
                var json = await Http.GetStringAsync(manifestUrl);
                var manifest = ParseManifest(json, gameKey);
                // The copy is written only after the document was accepted, so it never holds a
                // manifest that would be refused. A copy that cannot be written does not replace
                // the fresh manifest with the old one.
                try
                {
                    var tmpManifest = cachePath + ".tmp";
                    await File.WriteAllTextAsync(tmpManifest, json);
                    File.Move(tmpManifest, cachePath, true);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
                return manifest;
            }
            catch (Exception ex)
            {
                failure = ex.Message;
            }
        }
        if (File.Exists(cachePath))
            return ParseManifest(await File.ReadAllTextAsync(cachePath), gameKey);
        throw new InvalidDataException("Manifesto do jogo indisponível (" + failure + ").");
    }

    private static ArchiveGameManifest ParseManifest(string json, string gameKey)
    {
        var manifest = JsonSerializer.Deserialize<ArchiveGameManifest>(json, JsonOptions);
        if (manifest?.Parts == null || manifest.Parts.Count == 0)
            throw new InvalidDataException("Manifesto do jogo vazio.");
        // A manifest of the other game would install its files into this game's folder.
        if (manifest.Game != gameKey)
            throw new InvalidDataException("O manifesto pertence a outro jogo: " + manifest.Game);
        return manifest;
    }

    public async Task<List<ArchivePart>> VerifyAsync(ArchiveGameManifest manifest, string gameDir, IProgress<ArchiveGameProgress> progress)
    {
        var bad = new List<ArchivePart>();
        var total = manifest.Parts.Sum(part => part.Files.Count);
        var done = 0;
        foreach (var part in manifest.Parts)
        {
            var good = true;
            foreach (var entry in part.Files)
            {
                var path = GetDestinationPath(gameDir, entry.Path);
                // Once one file of a part is bad the whole part is downloaded again, so the rest
                // of its files are not hashed.
                good = good && await IsIntactAsync(path, entry.Size, entry.Sha256);
                done++;
                progress.Report(new ArchiveGameProgress(done * 100.0 / total, $"Verificando {done}/{total} • pacotes com problema: {bad.Count + (good ? 0 : 1)}"));
            }
            if (!good)
                bad.Add(part);
        }
        return bad;
    }

    public async Task RepairAsync(List<ArchivePart> parts, string baseUrl, string gameDir, IProgress<ArchiveGameProgress> progress)
    {
        var totalBytes = parts.Sum(part => Math.Max(0L, part.Size));
        long completedBytes = 0;
        foreach (var part in parts)
        {
            var temp = Path.Combine(Path.GetTempPath(), "BelteRiaPart_" + Guid.NewGuid().ToString("N") + ".zip");
            try
            {
                await DownloadAsync(baseUrl.TrimEnd('/') + "/" + part.Path.Replace('\\', '/'), temp, part, completedBytes, totalBytes, progress);
                if (!await IsIntactAsync(temp, part.Size, part.Sha256))
                    throw new InvalidDataException("tamanho ou SHA256 do pacote não confere com o manifesto.");
                progress.Report(new ArchiveGameProgress(0, "Extraindo " + part.Path + "..."));
                // Extraction refuses any entry that would land outside gameDir.
                await ZipFile.ExtractToDirectoryAsync(temp, gameDir, true);
                completedBytes += part.Size;
            }
            catch (Exception ex)
            {
                throw new InvalidDataException("Falha no pacote " + part.Path + ": " + ex.Message, ex);
            }
            finally
            {
                try { File.Delete(temp); } catch { }
            }
        }
    }

    private static async Task DownloadAsync(string url, string destination, ArchivePart part, long completedBytes, long totalBytes, IProgress<ArchiveGameProgress> progress)
    {
        using var response = await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();
        await using var input = await response.Content.ReadAsStreamAsync();
        await using var output = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.None, 1024 * 1024, FileOptions.Asynchronous | FileOptions.SequentialScan);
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
            var mb = received / 1024.0 / 1024.0;
            var speed = stopwatch.Elapsed.TotalSeconds > 0 ? mb / stopwatch.Elapsed.TotalSeconds : 0;
            progress.Report(new ArchiveGameProgress(totalBytes > 0 ? Math.Min(100, (completedBytes + received) * 100.0 / totalBytes) : 0,
                $"{part.Path} • {mb:0.0}/{part.Size / 1024.0 / 1024.0:0.0} MB • {speed:0.0} MB/s"));
        }
    }

    /// <summary>
    /// The hash is computed only when the size matches, as VerifyClientAsync does.
    /// </summary>
    private static async Task<bool> IsIntactAsync(string path, long size, string sha256)
    {
        if (!File.Exists(path) || new FileInfo(path).Length != size)
            return false;
        await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 1024 * 1024, FileOptions.Asynchronous | FileOptions.SequentialScan);
        return Convert.ToHexString(await SHA256.HashDataAsync(stream)).Equals(sha256, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Refuses a manifest path that resolves outside gameDir, as MainWindow.GetDestinationPath does.
    /// </summary>
    private static string GetDestinationPath(string gameDir, string path)
    {
        var relative = path.Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
        var root = Path.GetFullPath(gameDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        var full = Path.GetFullPath(Path.Combine(root, relative));
        if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Caminho inválido no manifesto: " + path);
        return full;
    }
}
