/*
 * Runs a four-page installation wizard: welcome, folder choice, progress and finish. Next drives
 * the flow. It validates the folder and checks that Install-Engine.exe and VC_redist.x64.exe sit
 * beside this program. It then starts the engine elevated and waits for it, while a 250 ms timer
 * polls setup-result.ini for the Stage shown on the progress page. After the engine exits, the
 * Complete, Error and Reboot keys in that file decide the outcome; on success the language choice
 * is recorded and the finish page offers to open the Launcher. The busy flag disables Next, hides
 * Back and blocks closing while the engine runs, and preview mode walks the pages without
 * installing.
 */
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Launcher.Presentation;

namespace Launcher.Installation;
internal sealed class SetupForm:SakuraWindow
{
    private readonly bool preview;
    /// <summary>
    /// step indexes both the pages and the text tables in SetStep. installed and rebootRequired are
    /// set only after a successful engine run, and they drive the finish decision and the exit
    /// code.
    /// </summary>
    private int step;private bool busy,installed,rebootRequired;
    private readonly Panel[] pages;
    private readonly SakuraButton next,back;
    private readonly Label stepLabel;private readonly TextBox directory;
    private readonly CheckBox desktop,openLauncher;private readonly Label installStatus,finishStatus;
    private readonly SakuraProgressBar progress;private readonly System.Windows.Forms.Timer timer;
    /// <summary>
    /// Path of the engine's result file. It stays null until an install starts, so ReadState
    /// returns empty strings before then.
    /// </summary>
    private string? resultPath;

    internal SetupForm(bool preview)
    {
        this.preview=preview;Text=UiText.T("Instalación de Sakura Mir3","Sakura Mir3 Setup");
        pages=new Panel[4];
        // All pages share one rectangle, and SetStep makes only the current one visible.
        for(var index=0;index<pages.Length;index++){pages[index]=new SakuraPanel{Bounds=new Rectangle(390,95,430,340)};Root.Controls.Add(pages[index]);}
        Root.Controls.Add(new PictureBox{Image=SakuraTheme.Art.Value,SizeMode=PictureBoxSizeMode.Zoom,BackColor=Color.Transparent,Bounds=new Rectangle(40,95,320,340)});
        var footer=new SakuraPanel{TopRule=true,Bounds=new Rectangle(0,455,860,65)};Root.Controls.Add(footer);
        stepLabel=SakuraTheme.Label("",9,SakuraTheme.Muted,true);stepLabel.SetBounds(60,24,300,22);
        back=new SakuraButton{Text=UiText.T("‹ Atrás","‹ Back"),Bounds=new Rectangle(520,14,140,36)};
        next=new SakuraButton{Bounds=new Rectangle(670,14,150,36)};footer.Controls.AddRange(new Control[]{stepLabel,back,next});
        directory=new TextBox{Text=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),"Sakura Mir3"),Font=new Font("Segoe UI",11)};
        desktop=Option(UiText.T("Crear un acceso directo en el escritorio","Create a desktop shortcut"));
        openLauncher=Option(UiText.T("Abrir Sakura Mir3 al finalizar","Open Sakura Mir3 when setup closes"));
        installStatus=SakuraTheme.Label("",10,SakuraTheme.Ink,true);finishStatus=SakuraTheme.Label("",10,SakuraTheme.Muted,true);
        progress=new SakuraProgressBar();timer=new System.Windows.Forms.Timer{Interval=250};
        // UpdateStatus runs before any install, so the progress label starts with the default
        // preparing text.
        BuildWelcome();BuildDirectory();BuildProgress();BuildFinish();UpdateStatus();
        // Runs after the pages are built, so every label, text box and progress bar is pinned
        // top-left and stretched to the page's client width.
        foreach(var page in pages) FitPageText(page);
        next.Click+=next_Click;back.Click+=back_Click;timer.Tick+=Timer_Tick;
        FormClosing+=SetupForm_FormClosing;FormClosed+=SetupForm_FormClosed;
        SetStep(0);
    }
    private static CheckBox Option(string text) =>
        new(){Text=text,Checked=true,ForeColor=SakuraTheme.Ink,BackColor=Color.Transparent,Font=new Font("Segoe UI",10)};

    private static void Heading(Panel page,string eyebrow,string title)
    {
        var kicker=SakuraTheme.Label(eyebrow,8,SakuraTheme.Rose,true);kicker.SetBounds(0,0,430,22);
        kicker.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
        var heading=SakuraTheme.Label(title,18);heading.SetBounds(0,28,430,45);
        heading.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
        page.Controls.Add(kicker);page.Controls.Add(heading);
    }
    private static void FitPageText(Panel page)
    {
        foreach(Control child in page.Controls)
        {
            // Buttons and check boxes keep their own widths and anchors.
            if(!(child is Label)&&!(child is TextBox)&&!(child is SakuraProgressBar)) continue;
            child.Anchor=AnchorStyles.Top|AnchorStyles.Left;
            // Math.Max keeps the width at least 1 when a control starts at or beyond the page's
            // right edge.
            child.Width=Math.Max(1,page.ClientSize.Width-child.Left);
        }
    }
    private static Label Prose(Panel page,string text,int y,int height,Color? colour=null)
    {
        var label=SakuraTheme.Label(text,10,colour??SakuraTheme.Muted,true);label.SetBounds(0,y,430,height);
        label.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
        page.Controls.Add(label);return label;
    }
    private void BuildWelcome()
    {
        var page=pages[0];
        Heading(page,UiText.T("COMIENZA TU HISTORIA","YOUR STORY BEGINS"),UiText.T("Bienvenido a Sakura.","Welcome to Sakura."));
        Prose(page,UiText.T("Un mundo por descubrir.\r\nTu aventura empieza aquí.","A world waiting to be discovered.\r\nYour adventure starts here."),85,55,SakuraTheme.Ink);
        Prose(page,UiText.T("Instalaremos el Launcher y los componentes necesarios. Después descargará el cliente actualizado desde el parche oficial.","Setup installs the Launcher and required components. The Launcher then downloads the latest client from the official patch server."),145,77);
        Prose(page,UiText.T("· Windows 10/11 · 64 bits\r\n· .NET incluido · Visual C++ si hace falta\r\n· Carpeta del juego a tu elección","· Windows 10/11 · 64-bit\r\n· .NET included · Visual C++ if needed\r\n· Choose your game folder"),240,85);
    }
    private void BuildDirectory()
    {
        var page=pages[1];
        Heading(page,UiText.T("UN LUGAR PARA TU AVENTURA","A HOME FOR YOUR ADVENTURE"),UiText.T("¿Dónde lo instalamos?","Choose where to install"));
        Prose(page,UiText.T("Carpeta del juego","Game folder"),85,23);
        directory.SetBounds(0,114,430,31);directory.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;page.Controls.Add(directory);
        var browse=new SakuraButton{Text=UiText.T("Elegir carpeta…","Browse…"),Width=165,Location=new Point(0,158)};
        browse.Click+=(_,_)=>{
            var dialog=new FolderBrowserDialog{Description=UiText.T("Elige una carpeta exclusiva para Sakura Mir3",
                "Choose a dedicated folder for Sakura Mir3")};
            // Opens the dialog in the parent of the typed folder. A blank field, or a root path
            // whose parent is null, falls back to C:\.
            dialog.SelectedPath=(string.IsNullOrWhiteSpace(directory.Text)?null:Path.GetDirectoryName(directory.Text))??"C:\\";
            // The typed text is replaced only when the player confirms a folder.
            using(dialog) if(dialog.ShowDialog(this)==DialogResult.OK) directory.Text=dialog.SelectedPath;
        };
        page.Controls.Add(browse);
        Prose(page,UiText.T("El Launcher, el cliente y sus actualizaciones quedarán juntos en esta carpeta.",
            "The Launcher, game client and updates will all be stored in this folder."),215,60);
        desktop.SetBounds(0,290,430,30);page.Controls.Add(desktop);
    }
    private void BuildProgress()
    {
        var page=pages[2];
        Heading(page,UiText.T("PREPARANDO EL VIAJE","PREPARING YOUR JOURNEY"),UiText.T("Instalando Sakura Mir3","Installing Sakura Mir3"));
        installStatus.SetBounds(0,100,430,100);installStatus.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;page.Controls.Add(installStatus);
        progress.SetBounds(0,220,430,7);progress.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;page.Controls.Add(progress);
        Prose(page,UiText.T("Los componentes se comprueban antes de continuar. No cierres el instalador durante este paso.","Required components are checked before continuing. Please do not close setup during this step."),255,70);
    }
    private void BuildFinish()
    {
        var page=pages[3];
        Heading(page,UiText.T("NOS VEMOS EN STAR ISLAND","SEE YOU IN STAR ISLAND"),UiText.T("Todo preparado.","You're ready to go."));
        Prose(page,UiText.T("✓  Launcher instalado","✓  Launcher installed"),100,38,SakuraTheme.Ink);
        finishStatus.SetBounds(0,158,430,130);finishStatus.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;page.Controls.Add(finishStatus);
        openLauncher.SetBounds(0,292,430,30);page.Controls.Add(openLauncher);
    }
    private void SetStep(int value)
    {
        step=value;
        for(var index=0;index<pages.Length;index++) pages[index].Visible=index==step;
        var titles=new[]{UiText.T("Bienvenida","Welcome"),UiText.T("Carpeta","Folder"),UiText.T("Instalación","Installation"),UiText.T("Finalizado","Complete")};
        var buttonText=new[]{UiText.T("Comenzar ›","Get started ›"),UiText.T("Instalar ›","Install ›"),UiText.T("Instalando…","Installing…"),UiText.T("Finalizar","Finish")};
        stepLabel.Text=titles[step]+" · "+(step+1)+UiText.T(" de 4"," of 4");
        // In preview, the install step shows a preview label instead of the Installing text.
        next.Text=preview&&step==2?UiText.T("Ver finalización ›","Preview finish ›"):buttonText[step];
        // Back appears only on the folder and install pages while idle. AcceptButton lets the
        // Enter key trigger Next.
        next.Enabled=!busy;back.Visible=!busy&&step>0&&step<3;AcceptButton=next;
    }
    private async Task Next()
    {
        // Stops re-entry from repeated clicks while the engine runs, since Next is awaited from an
        // async click handler.
        if(busy) return;
        if(step==3)
        {
            // The Launcher opens only after a real install with the option ticked and no reboot
            // pending.
            if(SetupProcessPolicy.ShouldOpen(installed,openLauncher.Checked,rebootRequired,preview))
            {
                try{Process.Start(SetupProcessPolicy.Launcher(directory.Text));}
                catch(Exception exception)
                {
                    MessageBox.Show(this,exception.Message,UiText.T("No se pudo abrir Sakura Mir3","Could not open Sakura Mir3"),
                        MessageBoxButtons.OK,MessageBoxIcon.Warning);
                    // Returning keeps the form open so the player can untick the option or try
                    // again. For example, when this process runs as administrator, Launcher
                    // refuses and the message explains why.
                    return;
                }
            }
            Close();return;
        }
        // Preview moves one page per click and shows a partly filled bar. Step 3 is already
        // handled above.
        if(preview){SetStep(step+1);progress.Value=62;return;}
        if(step==0){SetStep(1);return;}
        // The validated path replaces the typed text, so the engine arguments and the finish
        // message both use that form.
        try{directory.Text=InstallPolicy.Validate(directory.Text);}
        catch(Exception exception){MessageBox.Show(this,exception.Message,UiText.T("Revisa la carpeta","Check the destination folder"),MessageBoxButtons.OK,MessageBoxIcon.Warning);return;}
        var engine=Path.Combine(AppContext.BaseDirectory,"Install-Engine.exe");
        // Both files must sit beside this program. Otherwise only a warning is shown and the
        // wizard stays on the folder page.
        if(!File.Exists(engine)||!File.Exists(Path.Combine(AppContext.BaseDirectory,"VC_redist.x64.exe")))
        {
            MessageBox.Show(this,
                UiText.T("Abre el instalador completo de Sakura Mir3, no su componente interno.","Please open the complete Sakura Mir3 installer, not an internal component."),
                UiText.T("Falta el paquete de instalación","Installation package missing"));return;
        }
        busy=true;SetStep(2);progress.Marquee=true;
        // resultPath is set before the timer starts, so each tick reads the engine's file rather
        // than returning the default text.
        resultPath=Path.Combine(AppContext.BaseDirectory,"setup-result.ini");timer.Start();
        try
        {
            var start=SetupProcessPolicy.Engine(engine,directory.Text,desktop.Checked);
            using var process=Process.Start(start)??throw new IOException(UiText.T("No se pudo iniciar la instalación.","Setup could not be started."));
            // One last status read picks up the final Stage written before exit, since the timer
            // may not have ticked after it.
            await process.WaitForExitAsync();UpdateStatus();
            // A zero exit code is not enough on its own: the engine must also write Complete=1.
            // Its Error text, when present, becomes the message.
            if(process.ExitCode!=0||ReadState("Complete")!="1")
            {
                var failure=ReadState("Error");
                throw new IOException(failure.Length>0?failure:
                    UiText.T("La instalación no pudo completarse. Revisa permisos y espacio libre.",
                        "Setup could not be completed. Check permissions and free disk space."));
            }
            // Recorded only after success. If this throws, installed stays false and the wizard
            // returns to the folder page.
            PlayerLanguage.Select(directory.Text,UiText.Code);
            installed=true;rebootRequired=ReadState("Reboot")=="1";
            // When a reboot is pending, the open option is unticked and locked, so Finish only
            // closes the wizard.
            openLauncher.Enabled=!rebootRequired;if(rebootRequired) openLauncher.Checked=false;
            finishStatus.Text=UiText.T("Instalado en ","Installed in ")+directory.Text+".\r\n\r\n"+(rebootRequired?
                UiText.T("Windows requiere un reinicio para completar Visual C++. Reinicia antes de abrir el juego.",
                    "Windows must restart to finish installing Visual C++. Restart before opening the game."):
                UiText.T("Al pulsar Finalizar se abrirá el Launcher. Descargará el cliente actualizado en esta carpeta.",
            "Click Finish to open the Launcher. It will download the latest client into this folder."));
        }
        catch(Exception exception)
        {
            MessageBox.Show(this,exception.Message,UiText.T("Instalación no completada","Installation not completed"),MessageBoxButtons.OK,MessageBoxIcon.Warning);
        }
        finally{timer.Stop();progress.Marquee=false;busy=false;SetStep(installed?3:1);}
    }
    [DllImport("kernel32.dll",CharSet=CharSet.Unicode)]private static extern int GetPrivateProfileString(
        string section,string key,string defaultValue,System.Text.StringBuilder result,int size,string path);
    /// <summary>
    /// Reads from the [Install] section of the result file through the Windows profile API. A
    /// missing key or file gives "", and values longer than the 2048-character buffer come back
    /// truncated.
    /// </summary>
    private string ReadState(string key)
    {
        if(string.IsNullOrEmpty(resultPath)) return "";
        var value=new System.Text.StringBuilder(2048);
        GetPrivateProfileString("Install",key,"",value,value.Capacity,resultPath);
        return value.ToString();
    }
    private void UpdateStatus()
    {
        var stage=ReadState("Stage");
        installStatus.Text=stage switch
        {
            "requirements"=>UiText.T("Comprobando Visual C++ x64 oficial…\r\nSolo se instalará si hace falta.","Checking the official Visual C++ x64 runtime…\r\nIt will only be installed if needed."),
            "permissions"=>UiText.T("Preparando la carpeta del juego…","Preparing the game folder…"),
            "files"=>UiText.T("Instalando el Launcher y su configuración…","Installing the Launcher and its settings…"),
            "shortcuts"=>UiText.T("Creando los accesos directos…","Creating shortcuts…"),
            "done"=>UiText.T("Instalación terminada.","Installation complete."),
            _=>UiText.T("Preparando la instalación…","Preparing setup…"),
        };
    }
    internal void SelectPreviewStep(int value)
    {
        // Preview steps exist only for preview forms; a real install form throws.
        if(!preview) throw new InvalidOperationException();
        // Out-of-range values are clamped to the four pages.
        SetStep(Math.Clamp(value,0,3));
    }
    protected override void Dispose(bool disposing)
    {
        // The timer is not part of the control tree, so it is disposed here.
        if(disposing)timer.Dispose();
        base.Dispose(disposing);
    }
    private async void next_Click(object? sender,EventArgs e) => await Next();
    private void back_Click(object? sender,EventArgs e) => SetStep(Math.Max(0,step-1));
    private void Timer_Tick(object? sender,EventArgs e) => UpdateStatus();
    private void SetupForm_FormClosing(object? sender,FormClosingEventArgs e)
    {
        // Closing is refused while the engine runs, including closing from the title bar.
        if(busy) e.Cancel=true;
    }
    private void SetupForm_FormClosed(object? sender,FormClosedEventArgs e)
    {
        // A real run exits with 0 only after a successful install. Any other close, including
        // cancelling early, exits with 1602.
        if(!preview) Environment.ExitCode=installed?0:1602;
    }
}
