/*
 * Tests NewsFeed's conversion of a JSON post list into NewsEntry items, its filter for official
 * links and its text trimming.
 */
using System.Globalization;
using Launcher.Presentation;
using Xunit;

namespace Launcher.Tests;

public class NewsTests
{
    /// <summary>
    /// With en-US set, the day-first date expected below shows that date formatting does not follow
    /// the current culture.
    /// </summary>
    public NewsTests() => CultureInfo.CurrentCulture = new CultureInfo("en-US");

    /// <summary>
    /// Builds a post with single quotes, which the caller turns into double quotes; date is an
    /// optional extra member.
    /// </summary>
    static string Post(string link, string title, string date = "") =>
        "{'link':'" + link + "','title':{'rendered':'" + title + "'},'excerpt':{'rendered':'<p>Body &amp; more</p>\\n'}" + date + "}";

    [Fact]
    public void ParseKeepsThreeOfficialPostsAsPlainText()
    {
        // The first post has an outside link and is dropped, and of the four official posts only
        // three are kept. Tags are stripped and entities decoded in titles and excerpts.
        string json = "[" + string.Join(",",
            Post("https://other.example/a", "Dropped", ",'date':'2026-12-01T10:00:00'"),
            Post("https://game-portal.example/1", "<em>Fish</em> &amp; Chips", ",'date':'2026-12-10T18:00:00'"),
            Post("https://www.game-portal.example/2", "Second"),
            Post("https://game-portal.example/3", "Third"),
            Post("https://game-portal.example/4", "Fourth")) + "]";
        List<NewsEntry> entries = NewsFeed.Parse(json.Replace('\'', '"'));
        Assert.Equal(new[] { "Fish & Chips", "Second", "Third" }, entries.Select(entry => entry.Title));
        Assert.Equal(("10/12/2026", "Body & more"), (entries[0].Date, entries[0].Excerpt));
        // A post without a date shows this label in its place.
        Assert.Equal("NOTICIAS", entries[1].Date);
    }

    [Fact]
    public void ParseRefusesANonArrayAndAnOversizedBody()
    {
        Assert.Throws<InvalidDataException>(() => NewsFeed.Parse("{\"link\":\"https://game-portal.example/\"}"));
        // A body just over 512 KiB is refused even though it is a valid empty array.
        Assert.Throws<InvalidDataException>(() => NewsFeed.Parse("[" + new string(' ', 512 * 1024) + "]"));
    }

    [Fact]
    public void OnlyHttpsPortalLinksOnTheDefaultPortAreOfficial()
    {
        Assert.True(NewsFeed.IsOfficialLink(new Uri("https://www.game-portal.example/news")));
        Assert.False(NewsFeed.IsOfficialLink(new Uri("http://game-portal.example/")));
        // Only https on the default port, without user info, on the bare host or its www form,
        // counts as official.
        Assert.False(NewsFeed.IsOfficialLink(new Uri("https://game-portal.example:8443/")));
        Assert.False(NewsFeed.IsOfficialLink(new Uri("https://player@game-portal.example/")));
        Assert.False(NewsFeed.IsOfficialLink(new Uri("https://news.game-portal.example/")));
    }

    [Fact]
    public void PlainTextStaysWithinItsLimit()
    {
        string text = NewsFeed.PlainText(new string('a', 120), 90);
        // The text is cut to 89 characters plus an ellipsis, so the result is exactly the
        // 90-character limit.
        Assert.Equal(new string('a', 89) + "…", text);
        Assert.Equal("short", NewsFeed.PlainText(" short ", 5));
    }
}
