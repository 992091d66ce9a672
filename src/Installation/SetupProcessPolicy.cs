/*
 * Builds start settings for the install engine and for the installed Launcher, and decides when
 * the Launcher may open after setup.
 */
using System.Diagnostics;
using System.Security.Principal;

namespace Launcher.Installation;
internal static class SetupProcessPolicy
{
    internal static ProcessStartInfo Engine(string executable,string destination,bool desktop)
    {
        // Shell execution with the "runas" verb asks Windows to elevate the engine. The
        // destination is validated again here, so a bad folder throws before any prompt.
        return new ProcessStartInfo
        {
            FileName=Path.GetFullPath(executable),
            WorkingDirectory=Path.GetDirectoryName(Path.GetFullPath(executable))!,
            UseShellExecute=true,
            Verb="runas",
            Arguments="/S /DESKTOP="+(desktop?"1":"0")+" /LANG="+Presentation.UiText.Code+" /D="+InstallPolicy.Validate(destination)
        };
    }
    /// <summary>
    /// All four conditions must hold: a real completed install, the ticked option, no pending
    /// reboot and no preview.
    /// </summary>
    internal static bool ShouldOpen(bool installed,bool requested,bool rebootRequired,bool preview) =>
        installed&&requested&&!rebootRequired&&!preview;

    internal static ProcessStartInfo Launcher(string destination)
    {
        using var current=WindowsIdentity.GetCurrent();
        // Refuses when this process has administrator rights, so the game is not started elevated.
        if(new WindowsPrincipal(current).IsInRole(WindowsBuiltInRole.Administrator))
            throw new InvalidOperationException(Presentation.UiText.T(
                "Cierra este asistente y abre Sakura Mir3 desde el escritorio para jugar sin permisos de administrador. No uses Ejecutar como administrador en el instalador.",
                "Close setup and open Sakura Mir3 from your desktop to play without administrator privileges. Do not use Run as administrator for setup."));
        var directory=InstallPolicy.Validate(destination);var executable=Path.Combine(directory,"Launcher.exe");
        // Fails early when Launcher.exe is missing from the validated folder.
        if(!File.Exists(executable)) throw new FileNotFoundException(Presentation.UiText.T(
            "No se encuentra el Launcher instalado.","The installed Launcher could not be found."),executable);
        return new ProcessStartInfo{FileName=executable,WorkingDirectory=directory,UseShellExecute=true};
    }
}
