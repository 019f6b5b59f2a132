/*
 * A Windows Forms diagnostic window that Main builds from parsed command-line options. The user
 * picks an .exe, and Checks.Collect then runs on a thread-pool thread. Its text result goes into a
 * read-only report box, from which it can be copied or saved. A busy flag and the Enabled state of
 * the buttons coordinate the single run: closing is refused while a run is in progress. Every
 * user-facing string passes through L, which picks Turkish or English once, from the options.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

internal static class Program
{
  /// <summary>
  /// Windows Forms, the clipboard and the common file dialogs need a single-threaded apartment, so
  /// Main must keep this attribute.
  /// </summary>
  [STAThread]
  private static void Main(string[] args)
  {
    Application.EnableVisualStyles();
    // This must run before any window is created, which is why it comes before the form is
    // constructed.
    Application.SetCompatibleTextRenderingDefault(false);
    Application.Run(new DiagnosticForm(DiagnosticOptions.Parse(args)));
  }
}

internal sealed class DiagnosticForm : Form
{
  /// <summary>
  /// Only a Language value exactly equal to "tr" selects Turkish; any other value, including
  /// different casing, gives English.
  /// </summary>
  private readonly bool tr;
  private readonly DiagnosticOptions options;
  private readonly Button run = new Button(), copy = new Button(), save = new Button();
  private readonly Label status;
  private readonly TextBox report;
  /// <summary>
  /// True from after a file is chosen until Collect finishes or fails; the FormClosing handler
  /// reads it to refuse closing.
  /// </summary>
  private bool busy;

  private string L(string turkish, string english) { return tr ? turkish : english; }

  public DiagnosticForm(DiagnosticOptions options)
  {
    this.options = options;
    tr = options.Language == "tr";
    Text = L("Rumi · Kurulum tanılama", "Rumi · Installation diagnostics");
    ClientSize = new Size(820, 620);
    MinimumSize = new Size(770, 600);
    StartPosition = FormStartPosition.CenterScreen;
    Font = new Font("Segoe UI", 10f);
    BackColor = Color.FromArgb(21, 17, 28);
    ForeColor = Color.FromArgb(243, 233, 255);
    AutoScaleMode = AutoScaleMode.Dpi;
    // If the icon cannot be read from the executable, the form keeps the default icon.
    try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

    var layout = new TableLayoutPanel();
    layout.Dock = DockStyle.Fill;
    layout.Padding = new Padding(22);
    layout.ColumnCount = 1;
    // Title, description, buttons and status rows have fixed heights; the report row takes all
    // remaining height.
    layout.RowCount = 5;
    layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 46));
    layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 127));
    layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 52));
    layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
    layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 42));
    Controls.Add(layout);

    var title = new Label();
    title.Text = L("Kurulumda ne olduğunu birlikte görelim", "Let's check what is blocking installation");
    title.Font = new Font("Segoe UI", 17f, FontStyle.Bold);
    title.AutoSize = true;
    layout.Controls.Add(title, 0, 0);

    var description = new Label();
    description.Dock = DockStyle.Fill;
    description.Text = L(
      "İndirdiğin Rumi kurucusunu seç. Dosyanın bütünlüğünü, geçici klasörleri ve boş alanı kontrol edeceğiz. Doğrulama için yalnız resmî HTTPS yayın listesini okuruz; dosyan, adı ve raporun gönderilmez. Küçük deneme dosyaları temizlenir.\r\n\r\nRapor aşağıda görünür; paylaşmayı sen seçersin. Bu araç kurulum yapmaz veya Windows güvenlik ayarlarını değiştirmez.",
      "Select your downloaded Rumi installer. We check its integrity, temporary folders and free space. Verification only reads official HTTPS release metadata; your file, its name and the report are not uploaded. Small probe files are cleaned up.\r\n\r\nYou choose whether to share the report below. This tool does not install the launcher or change Windows security settings.");
    layout.Controls.Add(description, 0, 1);

    var buttons = new FlowLayoutPanel();
    buttons.Dock = DockStyle.Fill;
    buttons.WrapContents = false;
    SetupButton(run, L("Kurucuyu seç ve kontrol et", "Select installer and check"), 260);
    SetupButton(copy, L("Raporu kopyala", "Copy report"), 165);
    SetupButton(save, L("Raporu kaydet", "Save report"), 165);
    // Copy and save stay off until a run produces some report text.
    copy.Enabled = save.Enabled = false;
    buttons.Controls.Add(run);
    buttons.Controls.Add(copy);
    buttons.Controls.Add(save);
    layout.Controls.Add(buttons, 0, 2);

    report = new TextBox();
    report.Multiline = true;
    report.ReadOnly = true;
    report.ScrollBars = ScrollBars.Both;
    report.WordWrap = false;
    report.Dock = DockStyle.Fill;
    report.BackColor = Color.FromArgb(13, 12, 17);
    report.ForeColor = ForeColor;
    report.Font = new Font("Consolas", 10f);
    report.BorderStyle = BorderStyle.FixedSingle;
    layout.Controls.Add(report, 0, 3);

    status = new Label();
    status.Dock = DockStyle.Fill;
    status.TextAlign = ContentAlignment.MiddleLeft;
    status.ForeColor = Color.FromArgb(163, 235, 211);
    status.Text = L("Normal kullanıcı olarak açman yeterli.", "Run as your normal Windows user.");
    layout.Controls.Add(status, 0, 4);

    // The handler returns to the message loop at the first await, so the window keeps repainting
    // while checks run.
    run.Click += async delegate
    {
      await RunChecks();
    };
    copy.Click += delegate
    {
      // Any clipboard failure, for example when another process holds the clipboard, shows the
      // save-instead hint rather than crashing.
      try { Clipboard.SetText(report.Text); status.Text = L("Rapor kopyalandı. Destek görüşmesine yapıştırabilirsin.", "Report copied. You can paste it into your support conversation."); }
      catch { status.Text = L("Pano kullanılamıyor. Raporu dosyaya kaydedebilirsin.", "Clipboard unavailable. You can save the report instead."); }
    };
    save.Click += delegate
    {
      using (SaveFileDialog dialog = new SaveFileDialog())
      {
        dialog.Filter = "Text report (*.txt)|*.txt";
        dialog.FileName = "Rumi-Kurulum-Raporu.txt";
        dialog.OverwritePrompt = true;
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        // A byte order mark is written so editors detect UTF-8 and show Turkish characters
        // correctly; write errors are reduced to a code through Checks.ExceptionCode.
        try { File.WriteAllText(dialog.FileName, report.Text, new UTF8Encoding(true)); status.Text = L("Rapor kaydedildi.", "Report saved."); }
        catch (Exception error) { status.Text = L("Kaydedilemedi: ", "Could not save: ") + Checks.ExceptionCode(error); }
      }
    };
    FormClosing += delegate(object sender, FormClosingEventArgs e)
    {
      // While busy, every close request is cancelled, so the background Collect call is not cut
      // off by the window closing.
      if (!busy) return;
      e.Cancel = true;
      status.Text = L("Dosya kontrolü tamamlanıyor; lütfen bekle.", "File checks are still running; please wait.");
    };
  }

  private void SetupButton(Button button, string text, int width)
  {
    button.Text = text;
    button.Width = width;
    button.Height = 39;
    button.FlatStyle = FlatStyle.Flat;
    button.FlatAppearance.BorderColor = Color.FromArgb(128, 100, 150);
    button.BackColor = Color.FromArgb(57, 40, 74);
    button.ForeColor = ForeColor;
    button.Margin = new Padding(0, 0, 10, 0);
  }

  /// <summary>
  /// Shows the file picker, then runs Collect off the UI thread and puts either its report or an
  /// error code into the text box.
  /// </summary>
  private async Task RunChecks()
  {
    string installer;
    using (OpenFileDialog dialog = new OpenFileDialog())
    {
      dialog.Title = L("İndirdiğin Rumi kurucusunu seç", "Select your downloaded Rumi installer");
      dialog.Filter = "Windows installer (*.exe)|*.exe";
      dialog.CheckFileExists = true;
      dialog.Multiselect = false;
      // Cancelling the dialog returns before busy is set, so the buttons and flag are left as they
      // were.
      if (dialog.ShowDialog(this) != DialogResult.OK) return;
      installer = dialog.FileName;
    }
    // The buttons are disabled before awaiting, so a second run cannot start and an older report
    // cannot be copied mid-run.
    busy = true; run.Enabled = copy.Enabled = save.Enabled = false;
    status.Text = L("Kurucu, resmî yayın bilgisi ve geçici klasörler kontrol ediliyor…", "Checking the installer, official release metadata and temporary folders…");
    try
    {
      // Task.Run keeps Collect off the UI thread; the await resumes on the UI thread, so the text
      // box is set there, and any exception from Collect is rethrown here.
      report.Text = await Task.Run(delegate { return Checks.Collect(installer, options); });
      copy.Enabled = save.Enabled = true;
      status.Text = L("Hazır. Raporu kopyalayıp destek görüşmesine gönderebilirsin.", "Ready. Copy the report and share it in your support conversation.");
    }
    catch (Exception error)
    {
      // On failure, copy and save are still enabled, so the user can share the error code.
      report.Text = "Rumi diagnostic failure: " + Checks.ExceptionCode(error);
      copy.Enabled = save.Enabled = true;
      status.Text = L("Kontrol tamamlanamadı. Ekrandaki hata kodunu paylaşabilirsin.", "The check could not finish. You can share the error code shown here.");
    }
    finally { busy = false; run.Enabled = true; }
  }
}
