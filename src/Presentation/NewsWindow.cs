/*
 * Fetches up to three posts from a fixed endpoint, turns them into plain-text entries and shows
 * them in a launcher window. NewsFeed.Load downloads the response within a 7-second limit and a
 * 512 KiB cap, then hands the text to Parse. Parse drops every post whose link fails
 * IsOfficialLink. NewsWindow starts the load from its Load event, then replaces the status label
 * with one NewsButton per entry. Its closing token, cancelled on FormClosed, also cancels a load
 * still under way. NewsButton draws its entry's date, title and excerpt itself, scaled to the
 * screen DPI.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace Launcher.Presentation;

internal static class NewsFeed
{
    internal const string OfficialSite = "https://game-portal.example/";
    internal const string Discord = "https://discord.gg/example-invite";
    internal const string Endpoint = "https://game-portal.example/wp-json/wp/v2/posts?per_page=3&_fields=title,link,date,excerpt";
    /// <summary>
    /// 512 * 1024 = 524,288. The cap is checked against the declared Content-Length, the bytes
    /// actually read, and the length of the string given to Parse.
    /// </summary>
    const int MaxBytes = 512 * 1024;

    /// <summary>
    /// Null fails. Only an absolute https link to the portal host or its www form passes, with no
    /// user info and no port other than 443. For example, an http link or one with :8443 is
    /// rejected.
    /// </summary>
    internal static bool IsOfficialLink(Uri? uri) => uri is not null
        && uri.Scheme == Uri.UriSchemeHttps
        && string.IsNullOrEmpty(uri.UserInfo)
        && uri.IsDefaultPort
        && (uri.Host.Equals("game-portal.example", StringComparison.OrdinalIgnoreCase)
            || uri.Host.Equals("www.game-portal.example", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Replaces each tag with a space, decodes HTML entities, then collapses whitespace runs and
    /// trims. Each regex throws if it runs past 100 ms. Null counts as empty. Past the limit it
    /// keeps limit-1 characters plus '…', so limit 90 on a 120-character title yields 89 characters
    /// and the ellipsis.
    /// </summary>
    internal static string PlainText(string? value, int limit)
    {
        string text = Regex.Replace(value ?? "", "<[^>]*>", " ", RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(100));
        text = WebUtility.HtmlDecode(text);
        text = Regex.Replace(text, @"\s+", " ", RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(100)).Trim();
        return text.Length <= limit ? text : text[..Math.Max(0, limit - 1)] + "…";
    }

    /// <summary>
    /// Anything but a top-level array throws InvalidDataException, and nesting deeper than 16 makes
    /// JsonDocument.Parse throw. A post with no link, no title.rendered, a link that fails the
    /// check, or a title that is empty once cleaned is skipped rather than failing the list.
    /// </summary>
    internal static List<NewsEntry> Parse(string json)
    {
        if (json.Length > MaxBytes) throw new InvalidDataException("Noticias demasiado grandes.");
        using JsonDocument document = JsonDocument.Parse(json, new JsonDocumentOptions { MaxDepth = 16 });
        if (document.RootElement.ValueKind != JsonValueKind.Array) throw new InvalidDataException("Formato de noticias no válido.");
        List<NewsEntry> entries = new();
        // Keep the endpoint as trusted metadata only; each post can contain arbitrary remote links.
        foreach (JsonElement item in document.RootElement.EnumerateArray())
        {
            if (!item.TryGetProperty("link", out JsonElement linkText) || !Uri.TryCreate(linkText.GetString(), UriKind.Absolute, out Uri? link) || !IsOfficialLink(link)) continue;
            if (!item.TryGetProperty("title", out JsonElement title) || !title.TryGetProperty("rendered", out JsonElement titleText)) continue;
            string safeTitle = PlainText(titleText.GetString(), 90);
            if (safeTitle.Length == 0) continue;
            // A missing excerpt becomes an empty string. A present one is cut to 160 characters.
            string excerpt = item.TryGetProperty("excerpt", out JsonElement content) && content.TryGetProperty("rendered", out JsonElement excerptText) ? PlainText(excerptText.GetString(), 160) : "";
            // An absent or unparsable date falls back to a fixed label shown in its place.
            string date = item.TryGetProperty("date", out JsonElement dateText) && DateTime.TryParse(dateText.GetString(), out DateTime published) ? published.ToString("dd/MM/yyyy") : "NOTICIAS";
            entries.Add(new NewsEntry(safeTitle, excerpt, date, link));
            // Stops at three accepted entries. This matches the window's layout, where buttons sit
            // at y 0, 100 and 200 inside the 300-high list.
            if (entries.Count == 3) break;
        }
        return entries;
    }

    /// <summary>
    /// The timeout source is linked to the caller's token, so either the window closing or 7
    /// seconds passing cancels both the request and the body read.
    /// </summary>
    internal static async Task<List<NewsEntry>> Load(CancellationToken cancellation)
    {
        using CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellation);
        timeout.CancelAfter(TimeSpan.FromSeconds(7));
        // The configured endpoint is the only trusted network destination for this view; redirects are
        // not followed.
        using HttpClientHandler handler = new() { AllowAutoRedirect = false };
        using HttpClient client = new(handler);
        client.DefaultRequestHeaders.UserAgent.ParseAdd("SakuraMir3-Launcher/1.1");
        using HttpResponseMessage response = await client.GetAsync(Endpoint, HttpCompletionOption.ResponseHeadersRead, timeout.Token);
        // Any non-2xx status throws here. Because redirects are not followed, that includes a 3xx.
        response.EnsureSuccessStatusCode();
        // ContentLength is null when the length is not declared, and comparing null is false. In
        // that case only the loop's running check limits the size.
        if (response.Content.Headers.ContentLength > MaxBytes) throw new InvalidDataException("Noticias demasiado grandes.");
        using Stream stream = await response.Content.ReadAsStreamAsync(timeout.Token);
        using MemoryStream memory = new();
        byte[] buffer = new byte[8192];
        int read;
        while ((read = await stream.ReadAsync(buffer, timeout.Token)) > 0)
        {
            // The size is checked before writing, so the buffer never grows past MaxBytes.
            if (memory.Length + read > MaxBytes) throw new InvalidDataException("Noticias demasiado grandes.");
            memory.Write(buffer, 0, read);
        }
        return Parse(System.Text.Encoding.UTF8.GetString(memory.ToArray()));
    }
}

/// <summary>
/// Launcher window: the portal's latest posts, each opening its official link, and buttons for the
/// official site and Discord. Closing the window cancels a load still under way.
/// </summary>
internal sealed class NewsWindow : SakuraWindow
{
    /// <summary>
    /// Cancelled on FormClosed and disposed in Dispose. Its token is what ShowNews passes to the
    /// feed load.
    /// </summary>
    readonly CancellationTokenSource closing = new();
    readonly SakuraPanel list = new() { Bounds = new Rectangle(60, 140, 740, 300) };
    readonly Label status = SakuraTheme.Label(UiText.T("Cargando noticias…", "Loading news…"), 10f, SakuraTheme.Muted, true);

    internal NewsWindow()
    {
        Text = "Sakura Mir3";
        Label heading = SakuraTheme.Label(UiText.T("Últimas noticias", "Latest news"), 18f);
        heading.SetBounds(60, 90, 740, 40);
        status.SetBounds(0, 10, 740, 40);
        list.Controls.Add(status);
        SakuraPanel footer = new() { TopRule = true, Bounds = new Rectangle(0, 455, 860, 65) };
        SakuraButton site = new() { Text = UiText.T("Web oficial", "Official site"), Bounds = new Rectangle(520, 14, 140, 36) };
        SakuraButton discord = new() { Text = "Discord", Bounds = new Rectangle(670, 14, 150, 36) };
        site.Click += (_, _) => Open(NewsFeed.OfficialSite);
        discord.Click += (_, _) => Open(NewsFeed.Discord);
        footer.Controls.AddRange(new Control[] { site, discord });
        Root.Controls.AddRange(new Control[] { heading, list, footer });
        // ShowNews catches every exception, so nothing escapes this async event handler.
        Load += async (_, _) => await ShowNews();
        FormClosed += (_, _) => closing.Cancel();
    }

    /// <summary>
    /// No ConfigureAwait is used, so after the await the code resumes on the UI thread and can
    /// touch controls directly.
    /// </summary>
    async Task ShowNews()
    {
        try
        {
            List<NewsEntry> entries = await NewsFeed.Load(closing.Token);
            if (entries.Count == 0) status.Text = UiText.T("Aún no hay noticias.", "No news yet.");
            for (int index = 0; index < entries.Count; index++)
            {
                NewsEntry entry = entries[index];
                // Rows are 100 apart but 95 high, which leaves a 5-pixel gap between buttons.
                NewsButton button = new(entry) { Bounds = new Rectangle(0, index * 100, list.Width, 95) };
                // Only an official link leaves the launcher for the browser.
                button.Click += (_, _) =>
                {
                    if (NewsFeed.IsOfficialLink(entry.Link)) Open(entry.Link.AbsoluteUri);
                };
                list.Controls.Add(button);
            }
            // The status label stays only when there is nothing to show. With one or more entries
            // it is hidden.
            status.Visible = entries.Count == 0;
        }
        catch (Exception)
        {
            // Every failure ends here with the status label left visible: HTTP error, size cap,
            // parse error, regex timeout or cancellation.
            status.Text = UiText.T("No se pudieron cargar las noticias.", "The news could not be loaded.");
        }
    }

    /// <summary>
    /// Opens the link in the default browser. Mono's shell execute cannot open a URL, so on Unix the
    /// link goes to xdg-open; a failure is shown instead of ending the launcher.
    /// </summary>
    void Open(string link)
    {
        try
        {
            Process.Start(Environment.OSVersion.Platform == PlatformID.Unix ? new ProcessStartInfo("xdg-open", link) : new ProcessStartInfo(link) { UseShellExecute = true });
        }
        catch (Exception exception)
        {
            MessageBox.Show(this, exception.Message, UiText.T("No se pudo abrir el enlace", "Could not open the link"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    protected override void Dispose(bool disposing)
    {
        // The token source is disposed only on the managed-dispose path.
        if (disposing) closing.Dispose();
        base.Dispose(disposing);
    }
}

internal sealed record NewsEntry(string Title, string Excerpt, string Date, Uri Link);

/// <summary>
/// Owner-drawn post button. Text and the accessible name and description carry the title and
/// excerpt, while OnPaint draws the visible content without calling the base painter.
/// </summary>
internal sealed class NewsButton : Button
{
    /// <summary>
    /// Set by mouse enter and cleared on leave. Each change invalidates the button so the title
    /// repaints in Rose or Ink.
    /// </summary>
    bool hover;
    internal NewsEntry Entry { get; }

    internal NewsButton(NewsEntry entry)
    {
        Entry = entry;
        Text = entry.Title;
        AccessibleName = entry.Title;
        AccessibleDescription = entry.Excerpt;
        // A transparent container lets the root background show through without exposing grey WinForms.
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
        FlatStyle = FlatStyle.Flat;
        BackColor = Color.Transparent;
        Cursor = Cursors.Hand;
    }

    protected override void OnMouseEnter(EventArgs e)
    {
        hover = true;
        Invalidate();
        base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        hover = false;
        Invalidate();
        base.OnMouseLeave(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        // Layout offsets are in 96-DPI units. At 144 DPI the scale is 1.5, so the title's top of
        // 30 becomes 45 and its height of 26 becomes 39.
        float scale = e.Graphics.DpiX / 96f;
        int P(float value) => (int)Math.Round(value * scale);
        using Pen divider = new(SakuraTheme.Border);
        e.Graphics.DrawLine(divider, 0, 0, Width, 0);
        using Font date = new("Segoe UI", 8F);
        using Font title = new("Georgia", 14F);
        using Font body = new("Segoe UI", 9F);
        TextRenderer.DrawText(e.Graphics, Entry.Date, date, new Rectangle(0, P(10), Width, P(19)), SakuraTheme.Rose, TextFormatFlags.Left | TextFormatFlags.NoPrefix);
        TextRenderer.DrawText(e.Graphics, Entry.Title, title, new Rectangle(0, P(30), Width, P(26)), hover ? SakuraTheme.Rose : SakuraTheme.Ink, TextFormatFlags.Left | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        // The excerpt gets the height left below 65 scaled units, never less than 17. At 96 DPI a
        // 95-high button gives it 30.
        TextRenderer.DrawText(e.Graphics, Entry.Excerpt, body, new Rectangle(0, P(60), Width, Math.Max(P(17), Height - P(65))), SakuraTheme.Muted, TextFormatFlags.Left | TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        if (Focused) ControlPaint.DrawFocusRectangle(e.Graphics, Rectangle.Inflate(ClientRectangle, -3, -3));
    }
}
