/*
 * Exercises ArchiveGameInstaller against an HttpListener on a free loopback port, whose ServeAsync
 * loop answers each request from the _served map by the last segment of its path. The constructor
 * starts that server and packs Files into an in-memory zip. ServeManifest then puts the zip and a
 * JSON manifest describing it into _served and returns the manifest URL. Each test loads the
 * manifest through LoadManifestAsync and then calls VerifyAsync or RepairAsync on GameDir, all
 * inside a temp folder that Dispose deletes. xUnit builds a new instance per test, so each test
 * has its own server, port and folder.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Xunit;

namespace BelteRia.Tests;

/// <summary>
/// Serves a game manifest and its zip part from an HttpListener on 127.0.0.1 at a free port.
/// </summary>
public class ArchiveGameInstallerTests : IDisposable
{
    /// <summary>
    /// The two files packed into the zip and listed in the manifest; each text is both the file's
    /// content and, through its UTF-8 byte count and SHA-256, the size and hash the manifest
    /// declares.
    /// </summary>
    private static readonly (string Path, string Text)[] Files = { ("System/EOS.exe", "game"), ("data/world.pak", "world data") };

    /// <summary>
    /// CachePath and GameDir both lie under this folder, so the recursive delete in Dispose removes
    /// everything a test wrote.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("BelteRiaArchiveTest_").FullName;
    /// <summary>
    /// Read by ServeAsync on every request; ServeManifest overwrites both entries, so a later call
    /// changes what the same URL returns.
    /// </summary>
    private readonly Dictionary<string, byte[]> _served = new();
    private readonly HttpListener _server = new();
    private readonly string _baseUrl;
    private readonly ArchiveGameInstaller _installer = new();
    private readonly IProgress<ArchiveGameProgress> _progress = new Progress<ArchiveGameProgress>();
    private readonly byte[] _zip;

    public ArchiveGameInstallerTests()
    {
        // Port 0 makes the OS pick a free port; the probe is stopped again so HttpListener can
        // bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        _baseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/games/echo";
        probe.Stop();
        // The trailing slash makes the prefix cover every path under the base URL, such as
        // /games/echo/part1.zip.
        _server.Prefixes.Add(_baseUrl + "/");
        _server.Start();
        _ = ServeAsync();

        using var buffer = new MemoryStream();
        // The inner using disposes the ZipArchive before ToArray, because the archive's central
        // directory is written only on dispose.
        using (var archive = new ZipArchive(buffer, ZipArchiveMode.Create))
        {
            foreach (var (path, text) in Files)
                using (var writer = new StreamWriter(archive.CreateEntry(path).Open()))
                    writer.Write(text);
        }
        _zip = buffer.ToArray();
    }

    public void Dispose()
    {
        // Closing the listener makes GetContextAsync throw, which ends the ServeAsync loop.
        _server.Close();
        Directory.Delete(_root, true);
    }

    private async Task ServeAsync()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = await _server.GetContextAsync(); }
            catch (Exception) { return; }
            // Only the last segment selects the body, so /games/echo/manifest.json gives
            // "manifest.json"; any other name gets a 404 with an empty body.
            var name = context.Request.Url!.AbsolutePath.Split('/').Last();
            if (_served.TryGetValue(name, out var body))
                await context.Response.OutputStream.WriteAsync(body);
            else
                context.Response.StatusCode = 404;
            context.Response.Close();
        }
    }

    private static string Sha256(byte[] data) => Convert.ToHexString(SHA256.HashData(data));

    /// <summary>
    /// A given sha256 replaces only the part's hash, while the file entries keep their true hashes.
    /// </summary>
    private string ServeManifest(string game, byte[] zip, string? sha256 = null)
    {
        _served["part1.zip"] = zip;
        _served["manifest.json"] = JsonSerializer.SerializeToUtf8Bytes(new
        {
            game,
            version = "1",
            parts = new[]
            {
                new
                {
                    path = "part1.zip",
                    size = zip.Length,
                    sha256 = sha256 ?? Sha256(zip),
                    files = Files.Select(f => new { path = f.Path, size = Encoding.UTF8.GetByteCount(f.Text), sha256 = Sha256(Encoding.UTF8.GetBytes(f.Text)) })
                }
            }
        });
        return _baseUrl + "/manifest.json";
    }

    private string CachePath => Path.Combine(_root, "echo-manifest.json");
    private string GameDir => Path.Combine(_root, "EchoOfSoul");

    /// <summary>
    /// With an empty GameDir, verify reports the one part. After repair it reports none. "world
    /// DATA" is as long as "world data", so only the content hash can catch the edit.
    /// </summary>
    [Fact]
    public async Task VerifyListsMissingPartAndRepairInstallsIt()
    {
        var manifest = await _installer.LoadManifestAsync(ServeManifest("echo", _zip), CachePath, "echo");

        var bad = await _installer.VerifyAsync(manifest, GameDir, _progress);
        Assert.Single(bad);

        await _installer.RepairAsync(bad, _baseUrl, GameDir, _progress);
        Assert.Equal("game", File.ReadAllText(Path.Combine(GameDir, "System", "EOS.exe")));
        Assert.Empty(await _installer.VerifyAsync(manifest, GameDir, _progress));

        File.WriteAllText(Path.Combine(GameDir, "data", "world.pak"), "world DATA");
        Assert.Single(await _installer.VerifyAsync(manifest, GameDir, _progress));
    }

    [Fact]
    public async Task PartWithWrongHashIsNotUnpacked()
    {
        // Sha256 of one zero byte differs from the zip's hash, so the part's declared hash does
        // not match the bytes served.
        var manifest = await _installer.LoadManifestAsync(ServeManifest("echo", _zip, Sha256(new byte[1])), CachePath, "echo");

        await Assert.ThrowsAsync<InvalidDataException>(() => _installer.RepairAsync(manifest.Parts, _baseUrl, GameDir, _progress));
        // Passes only if GameDir is missing or empty, that is, if nothing was unpacked.
        Assert.False(Directory.Exists(GameDir) && Directory.EnumerateFileSystemEntries(GameDir).Any());
    }

    [Fact]
    public async Task ManifestFallsBackToCacheAndRefusesOtherGame()
    {
        var url = ServeManifest("echo", _zip);
        await _installer.LoadManifestAsync(url, CachePath, "echo");

        // A cache that cannot be written still gives the manifest just fetched, not the old copy.
        Directory.CreateDirectory(CachePath + ".tmp");
        // The second manifest differs from the first only in the part hash, so reading that hash
        // shows which copy came back.
        var newSha256 = Sha256(new byte[1]);
        Assert.Equal(newSha256, (await _installer.LoadManifestAsync(ServeManifest("echo", _zip, newSha256), CachePath, "echo")).Parts[0].Sha256);
        // With the server closed, this load can only succeed from the cached copy.
        _server.Close();
        Assert.Single((await _installer.LoadManifestAsync(url, CachePath, "echo")).Parts);

        // The cached copy is Echo's, so Aura refuses it as well as a fetch of another game's manifest.
        await Assert.ThrowsAsync<InvalidDataException>(() => _installer.LoadManifestAsync("", CachePath, "aura"));
    }

    [Fact]
    public async Task OtherGameManifestAndPathOutsideGameFolderAreRefused()
    {
        var url = ServeManifest("aura", _zip);
        // The fetched manifest names "aura" while "echo" is expected; the next assertion checks
        // that no cache file was written for it.
        await Assert.ThrowsAsync<InvalidDataException>(() => _installer.LoadManifestAsync(url, CachePath, "echo"));
        Assert.False(File.Exists(CachePath));

        // The file path climbs out of GameDir through "..", and VerifyAsync must reject it.
        var manifest = new ArchiveGameManifest { Game = "echo", Parts = { new ArchivePart { Files = { new ManifestEntry { Path = "../outside.txt" } } } } };
        await Assert.ThrowsAsync<InvalidDataException>(() => _installer.VerifyAsync(manifest, GameDir, _progress));
    }
}
