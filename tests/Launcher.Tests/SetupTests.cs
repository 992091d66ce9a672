/*
 * Tests the theme frame renderer, a PatchInformation save-and-read round trip, and preview-only
 * page jumps on SetupForm.
 */
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Launcher.Installation;
using Launcher.Presentation;
using Xunit;

namespace Launcher.Tests;

public class SetupTests
{
    public SetupTests() => CultureInfo.CurrentUICulture = new CultureInfo("en-US");

    /// <summary>
    /// Flattens the control tree depth-first, listing each child before its own descendants.
    /// </summary>
    static IEnumerable<Control> All(Control root) => root.Controls.Cast<Control>().SelectMany(child => All(child).Prepend(child));

    [Fact]
    public void RenderFrameFitsTheAskedSizeAndACollapsedOne()
    {
        using Bitmap frame = SakuraTheme.RenderFrame(new Size(860, 560), 1.5f);
        Assert.Equal(new Size(860, 560), frame.Size);
        using Bitmap collapsed = SakuraTheme.RenderFrame(new Size(0, -4), 1f);
        // A zero or negative size still gives a 1 by 1 bitmap.
        Assert.Equal(new Size(1, 1), collapsed.Size);
    }

    [Fact]
    public void PatchInformationReadsBackWhatSaveWrote()
    {
        using MemoryStream stream = new();
        // A length of 2^33 does not fit in 32 bits, so it checks that the full 64-bit value
        // survives the round trip.
        new PatchInformation { FileName = "Data\\Map.lib", CompressedLength = 1L << 33, CheckSum = new byte[] { 1, 2, 250 } }.Save(new BinaryWriter(stream));
        stream.Position = 0;
        PatchInformation read = new(new BinaryReader(stream));
        Assert.Equal(("Data\\Map.lib", 1L << 33), (read.FileName, read.CompressedLength));
        Assert.Equal(new byte[] { 1, 2, 250 }, read.CheckSum);
        // The reader must consume exactly the bytes that were written.
        Assert.Equal(stream.Length, stream.Position);
    }

    [Fact]
    public void OnlyAPreviewJumpsToTheFinishPage()
    {
        using SetupForm preview = new(true);
        preview.SelectPreviewStep(9);
        // Page 9 lies past the last page and lands on the finish page.
        Assert.Contains(All(preview), control => control.Text == "Complete · 4 of 4");
        Assert.Contains(All(preview), control => control.Text == "Finish");
        using SetupForm real = new(false);
        // A real, non-preview setup refuses to jump between pages.
        Assert.Throws<InvalidOperationException>(() => real.SelectPreviewStep(3));
    }
}
