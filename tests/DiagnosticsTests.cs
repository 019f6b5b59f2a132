/*
 * Tests that build a throwaway installer and a local SHA256SUMS file in a fresh temporary folder,
 * run Checks.Collect on them, and assert on exact report lines, which end in "\r\n". The private
 * Collect helper makes the folder, passes the metadata file as a file URI through the --metadata
 * option, and deletes the folder afterwards.
 */
using System;
using System.IO;
using Xunit;

public class DiagnosticsTests
{
  // The SHA-256 of "MZ rumi installer 1.0", as sha256sum prints it.
  private const string InstallerHash = "0089ffa242c3bdfad8e7c8a14cf25c536f60f4fdd651c67c87ac2ba711c654da";

  [Fact]
  public void ParseReadsLanguageAndMetadataAddress()
  {
    DiagnosticOptions options = DiagnosticOptions.Parse(new[] { "--lang", "tr", "--metadata", "file:///tmp/SHA256SUMS" });
    Assert.Equal("tr", options.Language);
    Assert.Equal("file:///tmp/SHA256SUMS", options.MetadataAddress);
    // With no arguments the loop never runs, so Language stays null and the address keeps its
    // default.
    options = DiagnosticOptions.Parse(new string[0]);
    Assert.Null(options.Language);
    Assert.Equal(DiagnosticOptions.OfficialMetadataAddress, options.MetadataAddress);
  }

  /// <summary>
  /// Writes the installer and release metadata that lists it into a new folder, and returns the
  /// report on the installer with content as its bytes.
  /// </summary>
  private static string Collect(string content, string metadataAddress = null)
  {
    string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(folder);
    string metadata = Path.Combine(folder, "SHA256SUMS"), installer = Path.Combine(folder, "Rumi-Setup.exe");
    // Only the second entry carries the installer's hash, so the verdict has to pass over a line
    // that doesn't match.
    File.WriteAllText(metadata, new string('0', 64) + "  Rumi-Setup-0.9.exe\n" + InstallerHash + "  Rumi-Setup-1.0.exe\n");
    File.WriteAllText(installer, content);
    // The finally deletes the folder only after Collect has returned its finished report.
    try { return Checks.Collect(installer, DiagnosticOptions.Parse(new[] { "--metadata", metadataAddress ?? new Uri(metadata).AbsoluteUri })); }
    finally { Directory.Delete(folder, true); }
  }

  [Fact]
  public void PublishedInstallerIsNamedWithItsHash()
  {
    string report = Collect("MZ rumi installer 1.0");
    // The 21 bytes are the 21 ASCII characters of the content.
    Assert.Contains("Installer: Rumi-Setup.exe\r\nSize (bytes): 21\r\nSHA-256: " + InstallerHash + "\r\n", report);
    Assert.Contains("Verdict: matches the published installer Rumi-Setup-1.0.exe\r\n", report);
  }

  [Fact]
  public void ChangedInstallerMatchesNone()
  {
    // A letter O in place of the zero changes the hash, so no entry matches.
    Assert.Contains("Verdict: matches no published installer", Collect("MZ rumi installer 1.O"));
  }

  [Fact]
  public void UnreadableMetadataStillChecksTemporaryFolders()
  {
    string report = Collect("MZ rumi installer 1.0", "file:///nonexistent/SHA256SUMS");
    Assert.Matches("Verdict: the release metadata could not be read: \\w+ 0x[0-9A-F]{8}\r\n", report);
    // The metadata failure is caught inside Collect, so the temporary-folder checks still run.
    Assert.Contains("Temporary folder: " + Path.GetTempPath() + "\r\n  Probe file: written, read back and deleted\r\n  Free space (bytes): ", report);
  }

  [Fact]
  public void UnreadableInstallerIsLetThrough()
  {
    // File.OpenRead fails before any metadata is fetched, and ThrowsAny also accepts IOException
    // subclasses.
    Assert.ThrowsAny<IOException>(() => Checks.Collect("/nonexistent/Rumi-Setup.exe", DiagnosticOptions.Parse(new string[0])));
  }

  [Fact]
  public void ExceptionCodeIsTypeAndHResult()
  {
    // The message's path must not reach the code.
    Assert.Equal("UnauthorizedAccessException 0x80070005", Checks.ExceptionCode(new UnauthorizedAccessException("C:\\secret")));
  }
}
