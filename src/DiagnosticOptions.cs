/// <summary>
/// The command-line options: the window's language and the address of the release metadata that
/// the installer is checked against.
/// </summary>
internal sealed class DiagnosticOptions
{
  /// <summary>
  /// The official HTTPS address of the release metadata, which the publisher sets here; this
  /// reserved name never resolves.
  /// </summary>
  public const string OfficialMetadataAddress = "https://releases.invalid/SHA256SUMS";

  public string Language { get; private set; }
  public string MetadataAddress { get; private set; }

  public static DiagnosticOptions Parse(string[] args)
  {
    var options = new DiagnosticOptions { MetadataAddress = OfficialMetadataAddress };
    // Each option takes the argument after it; any other argument is left alone.
    for (int i = 0; i + 1 < args.Length; i++)
    {
      if (args[i] == "--lang") options.Language = args[++i];
      else if (args[i] == "--metadata") options.MetadataAddress = args[++i];
    }
    return options;
  }
}
