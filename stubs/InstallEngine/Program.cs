// Stand-in for the installer engine (Install-Engine.exe) that setup starts with
// /S /DESKTOP=0|1 /LANG=es|en /D=<folder>. It copies the launcher that lies beside it into the
// folder, adds a desktop shortcut on request and reports its stage, outcome or error in
// setup-result.ini beside itself, section [Install], as setup reads it.
using System.Text;

string here = AppContext.BaseDirectory;
string result = Path.Combine(here, "setup-result.ini");
var state = new Dictionary<string, string>();
void Report(string key, string value)
{
    state[key] = value;
    File.WriteAllText(result, "[Install]\r\n" + string.Concat(state.Select(entry => entry.Key + "=" + entry.Value.Replace("\r", " ").Replace("\n", " ") + "\r\n")), Encoding.Unicode);
}
void Stage(string name)
{
    Report("Stage", name);
    Thread.Sleep(700);
}

try
{
    // The folder may hold spaces, so it is the rest of the command line after /D=.
    string line = string.Join(" ", args);
    int start = line.IndexOf("/D=", StringComparison.Ordinal);
    if (start < 0) throw new ArgumentException("No destination folder (/D=) given.");
    string folder = line.Substring(start + 3);
    bool desktop = args.Contains("/DESKTOP=1");
    File.Delete(result);
    Stage("requirements");
    Stage("permissions");
    Directory.CreateDirectory(folder);
    Stage("files");
    foreach (string file in Directory.GetFiles(here).Where(file => Path.GetFileName(file).StartsWith("Launcher.exe") || file.EndsWith(".dll")))
        File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
    Stage("shortcuts");
    if (desktop)
    {
        string shortcuts = Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)).FullName;
        File.WriteAllText(Path.Combine(shortcuts, "Sakura Mir3.desktop"), "[Desktop Entry]\nType=Application\nName=Sakura Mir3\nPath=" + folder
            + "\nExec=mono \"" + Path.Combine(folder, "Launcher.exe") + "\"\n");
    }
    Stage("done");
    Report("Complete", "1");
    Report("Reboot", "0");
    return 0;
}
catch (Exception exception)
{
    Report("Error", exception.Message);
    return 1;
}
