/*
 * Holds the launcher's configuration with built-in defaults: one unprefixed group for the main
 * game (folder, executable, site, manifest and patch URLs, version), then Eos- and Aura-prefixed
 * groups for two archive games, each with its own folder, executable, manifest and patch URLs.
 */
using System.Text.Json;

namespace BelteRia;

public sealed class LauncherSettings
{
    public string GameDirectory { get; set; } = ".";
    public string GameExe { get; set; } = "Metin2_Release.exe";
    public string SiteUrl { get; set; } = "http://203.0.113.10:8088/index.html#metin2";
    public string DiscordUrl { get; set; } = "";
    public string ManifestUrl { get; set; } = "";
    public string PatchBaseUrl { get; set; } = "";
    public string PatchSourceDirectory { get; set; } = "";
    public string LauncherUpdateManifestUrl { get; set; } = "";
    public string Version { get; set; } = "Brarazo 0.1.10";

    public string EosGameDirectory { get; set; } = "..\\EchoOfSoul";
    public string EosGameExe { get; set; } = "System\\EOS.exe";
    /// <summary>
    /// Hosts are kept as plain "address:port" strings and are not parsed here.
    /// </summary>
    public string EosHost { get; set; } = "127.0.0.1:12557";
    public string EosLoginHost { get; set; } = "127.0.0.1:12567";
    public string EosBtServer { get; set; } = "127.0.0.1:9999";
    public string EosVersion { get; set; } = "0.04.1130";
    public string EosSiteUrl { get; set; } = "http://203.0.113.10:8088/index.html#echo";
    public string EosDiscordUrl { get; set; } = "";
    /// <summary>
    /// LoadManifestAsync downloads this, rejects it unless its Game matches the game key, and falls
    /// back to its cached copy when the URL is blank.
    /// </summary>
    public string EosManifestUrl { get; set; } = "http://203.0.113.10:8088/games/echo/manifest.json";
    /// <summary>
    /// RepairAsync trims any trailing '/' before appending a part's Path, so this works with or
    /// without one.
    /// </summary>
    public string EosPatchBaseUrl { get; set; } = "http://203.0.113.10:8088/games/echo";

    public string AuraGameDirectory { get; set; } = "..\\AuraKingdom";
    public string AuraGameExe { get; set; } = "game.bin";
    public string AuraManifestUrl { get; set; } = "http://203.0.113.10:8088/games/aura/manifest.json";
    public string AuraPatchBaseUrl { get; set; } = "http://203.0.113.10:8088/games/aura";
    public string AuraSiteUrl { get; set; } = "http://203.0.113.10:8088/index.html#aura";
    public string AuraDiscordUrl { get; set; } = "";
}
