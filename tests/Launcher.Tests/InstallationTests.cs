/*
 * Covers the install-folder check, the engine command that SetupProcessPolicy builds, the rule for
 * opening the launcher after setup, and how PlayerLanguage writes the chosen language into the
 * client's ini. Each test works in its own random temp folder, which Dispose deletes with
 * everything in it. The English UI culture is forced so that messages and the /LANG switch come
 * out in English.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text;
using Launcher.Installation;
using Xunit;

namespace Launcher.Tests;

public class InstallationTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets a fresh, empty folder.
    /// </summary>
    readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    string Ini => Path.Combine(root, "Zircon.ini");

    public InstallationTests() => CultureInfo.CurrentUICulture = new CultureInfo("en-US");

    public void Dispose() => Directory.Delete(root, true);

    [Fact]
    public void ValidateRefusesEmptyRelativeAndRootFoldersAndNormalisesAGoodOne()
    {
        Assert.Contains("Choose a folder", Assert.Throws<ArgumentException>(() => InstallPolicy.Validate(" ")).Message);
        Assert.Contains("full path", Assert.Throws<ArgumentException>(() => InstallPolicy.Validate("Games/Sakura Mir3")).Message);
        // The root of the temp folder's own drive stands for a drive root.
        Assert.Contains("root", Assert.Throws<ArgumentException>(() => InstallPolicy.Validate(Path.GetPathRoot(root)!)).Message);
        // The "old" then ".." pair collapses, showing the result is the normalised full path.
        Assert.Equal(Path.Combine(root, "Sakura Mir3"), InstallPolicy.Validate(Path.Combine(root, "old", "..", "Sakura Mir3")));
    }

    [Fact]
    public void EngineRunsSilentlyWithTheLanguageAndTheValidatedFolder()
    {
        // The folder goes through the same normalising, and the desktop flag becomes /DESKTOP=1.
        ProcessStartInfo start = SetupProcessPolicy.Engine("Install-Engine.exe", Path.Combine(root, "old", "..", "Game One"), true);
        Assert.Equal("/S /DESKTOP=1 /LANG=en /D=" + Path.Combine(root, "Game One"), start.Arguments);
        // The engine path is made absolute and started through the shell with the "runas" verb,
        // which asks for elevation.
        Assert.Equal((Path.GetFullPath("Install-Engine.exe"), "runas", true), (start.FileName, start.Verb, start.UseShellExecute));
        // Switching the UI culture to Spanish turns /LANG into es, and a false desktop flag gives
        // /DESKTOP=0.
        CultureInfo.CurrentUICulture = new CultureInfo("es-ES");
        Assert.StartsWith("/S /DESKTOP=0 /LANG=es /D=", SetupProcessPolicy.Engine("Install-Engine.exe", root, false).Arguments);
        // An empty folder is refused here just as Validate refuses it.
        Assert.Throws<ArgumentException>(() => SetupProcessPolicy.Engine("Install-Engine.exe", "", false));
    }

    [Fact]
    public void LauncherOpensOnlyAfterARealInstallThePlayerWantsWithoutAReboot()
    {
        Assert.True(SetupProcessPolicy.ShouldOpen(true, true, false, false));
        // Each refused case flips one of the four flags away from the single combination that
        // opens the launcher.
        Assert.False(SetupProcessPolicy.ShouldOpen(false, true, false, false));
        Assert.False(SetupProcessPolicy.ShouldOpen(true, false, false, false));
        Assert.False(SetupProcessPolicy.ShouldOpen(true, true, true, false));
        Assert.False(SetupProcessPolicy.ShouldOpen(true, true, false, true));
    }

    [Fact]
    public void ChosenLanguageReachesTheIniOnceWithChatTranslationOff()
    {
        PlayerLanguage.Select(root, "es");
        PlayerLanguage.ApplyDefaults(root);
        string ini = File.ReadAllText(Ini, Encoding.Unicode);
        // With no ini present, the new file uses bare line feeds.
        Assert.Contains("[Graphics]\nLanguage=Spanish", ini);
        Assert.Contains("[Game]\nChatTranslationLanguage=off", ini);
        // After the player's own edit, a second ApplyDefaults leaves the file unchanged, so the
        // defaults are applied only once.
        File.WriteAllText(Ini, "[Graphics]\nLanguage=English", Encoding.Unicode);
        PlayerLanguage.ApplyDefaults(root);
        Assert.Equal("[Graphics]\nLanguage=English", File.ReadAllText(Ini, Encoding.Unicode));
    }

    [Fact]
    public void PlayersOwnChatSettingIsKept()
    {
        File.WriteAllText(Ini, "[Game]\r\nChatTranslationLanguage=es\r\n", Encoding.Unicode);
        PlayerLanguage.Select(root, "en");
        PlayerLanguage.ApplyDefaults(root);
        // The existing chat entry is kept, and the missing Graphics section is appended after a
        // blank line using the file's CRLF endings.
        Assert.Equal("[Game]\r\nChatTranslationLanguage=es\r\n\r\n[Graphics]\r\nLanguage=English", File.ReadAllText(Ini, Encoding.Unicode));
    }

    [Fact]
    public void CorruptPreferenceIsRefused()
    {
        File.WriteAllText(Path.Combine(root, PlayerLanguage.PreferenceFile), "{\"Language\":\"fr\",\"PendingDefaults\":true}");
        // A language outside Spanish and English fails before any ini is written.
        Assert.Throws<InvalidDataException>(() => PlayerLanguage.ApplyDefaults(root));
        Assert.False(File.Exists(Ini));
    }

    [Fact]
    public void SetEntryKeepsCrlfReplacesWithinItsSectionAndInsertsBeforeTheNextOne()
    {
        string source = "[Game]\r\nLanguage=x\r\n[Graphics]\r\nLanguage=Spanish\r\n[Sound]\r\nVolume=3";
        Assert.Equal("[Game]\r\nLanguage=x\r\n[Graphics]\r\nLanguage=English\r\n[Sound]\r\nVolume=3", PlayerLanguage.SetEntry(source, "Graphics", "Language", "English"));
        // The Language key under Game is left alone, and a missing key goes at the end of its own
        // section, just before the next header.
        Assert.Equal("[Game]\r\nLanguage=x\r\nChat=off\r\n[Graphics]\r\nLanguage=Spanish\r\n[Sound]\r\nVolume=3", PlayerLanguage.SetEntry(source, "Game", "Chat", "off"));
    }
}
