using System.Collections.Generic;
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
