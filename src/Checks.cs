using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The checks behind "Select installer and check", and the error codes that the form shows.
/// </summary>
internal static class Checks
{
  /// <summary>
  /// Returns the type name and HResult only, since messages are localised and can carry paths.
  /// </summary>
  public static string ExceptionCode(Exception error)
  {
    return error.GetType().Name + " 0x" + error.HResult.ToString("X8");
  }

  /// <summary>
  /// Builds the plain-text report in English, which support reads whatever the window's language.
  /// </summary>
  public static string Collect(string installer, DiagnosticOptions options)
  {
    var report = new StringBuilder();
    // A Windows TextBox shows a lone "\n" as no line break, so every line ends in "\r\n".
    Action<string, object> line = delegate(string name, object value) { report.Append(name + ": " + value + "\r\n"); };
    line("Report time", DateTime.UtcNow.ToString("u"));
    line("Windows version", Environment.OSVersion.VersionString);
    line("64-bit Windows", Environment.Is64BitOperatingSystem ? "yes" : "no");

    // An installer that can't be read throws here, and the form shows its failure code.
    string hash;
    using (FileStream stream = File.OpenRead(installer))
    using (SHA256 sha = SHA256.Create())
    {
      line("Installer", Path.GetFileName(installer));
      line("Size (bytes)", stream.Length);
      hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
    }
    line("SHA-256", hash);
    try
    {
      string metadata, published = null;
      using (var client = new WebClient()) { client.Encoding = Encoding.UTF8; metadata = client.DownloadString(options.MetadataAddress); }
      // Each line is "<sha256 hex>  <file name>" as sha256sum prints it, with "*" before the name
      // in its binary mode.
      foreach (string entry in metadata.Split('\n'))
        if (published == null && entry.StartsWith(hash + " ", StringComparison.OrdinalIgnoreCase)) published = entry.Substring(hash.Length).Trim().TrimStart('*');
      line("Verdict", published != null ? "matches the published installer " + published : "matches no published installer (a damaged or changed download)");
    }
    catch (Exception error) { line("Verdict", "the release metadata could not be read: " + ExceptionCode(error)); }

    var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    foreach (string folder in new[] { Path.GetTempPath(), Environment.GetEnvironmentVariable("TEMP"), Environment.GetEnvironmentVariable("TMP") })
    {
      // A trailing separator is dropped so that one folder named in two ways is checked once.
      if (string.IsNullOrEmpty(folder) || !seen.Add(folder.TrimEnd('\\', '/'))) continue;
      line("Temporary folder", folder);
      string probe = null, result;
      try
      {
        probe = Path.Combine(folder, "rumi-probe-" + Guid.NewGuid().ToString("N") + ".tmp");
        File.WriteAllText(probe, probe);
        result = File.ReadAllText(probe) == probe ? "written, read back and deleted" : "read back differs";
        File.Delete(probe);
      }
      catch (Exception error)
      {
        result = ExceptionCode(error);
        // The probe is removed even when an earlier step failed.
        try { if (probe != null) File.Delete(probe); } catch { }
      }
      line("  Probe file", result);
      try { line("  Free space (bytes)", new DriveInfo(Path.GetPathRoot(Path.GetFullPath(folder))).AvailableFreeSpace); }
      catch (Exception error) { line("  Free space (bytes)", ExceptionCode(error)); }
    }
    return report.ToString();
  }
}
