using Launcher.Presentation;

namespace Launcher.Installation;
internal static class InstallPolicy
{
    /// <summary>
    /// Returns the absolute form of the typed folder; an empty box, a relative path and a drive or
    /// file-system root are refused, since the game needs a dedicated folder.
    /// </summary>
    internal static string Validate(string folder)
    {
        if(string.IsNullOrWhiteSpace(folder)) throw new ArgumentException(UiText.T("Elige una carpeta para instalar Sakura Mir3.","Choose a folder to install Sakura Mir3 in."));
        if(!Path.IsPathRooted(folder)) throw new ArgumentException(UiText.T("Escribe la ruta completa de la carpeta, por ejemplo C:\\Juegos\\Sakura Mir3.",
            "Enter the folder's full path, for example C:\\Games\\Sakura Mir3."));
        var full=Path.GetFullPath(folder);char[] separators={Path.DirectorySeparatorChar,Path.AltDirectorySeparatorChar};
        if(full.TrimEnd(separators)==Path.GetPathRoot(full)!.TrimEnd(separators)) throw new ArgumentException(UiText.T(
            "Elige una carpeta exclusiva para Sakura Mir3, no la raíz de una unidad.","Choose a dedicated folder for Sakura Mir3, not the root of a drive."));
        return full;
    }
}
