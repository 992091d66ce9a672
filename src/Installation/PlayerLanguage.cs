/*
 * Keeps the player's language ("es" or "en") in a JSON file in the install folder, and later
 * writes it into Zircon.ini. Select saves the choice with PendingDefaults set. ApplyDefaults
 * writes the ini entries and then clears that flag. SetEntry and HasEntry edit INI text line by
 * line, and both file writes go through WriteAtomic.
 */
using System.Text;
using System.Text.Json;

namespace Launcher.Installation;
internal static class PlayerLanguage
{
    internal const string PreferenceFile=".sakura-language.json";
    /// <summary>
    /// PendingDefaults means Zircon.ini still needs the language written. PreserveChatPreference
    /// records that the ini already had a chat translation entry when the language was chosen.
    /// </summary>
    internal sealed record Choice(string Language,bool PendingDefaults,bool PreserveChatPreference=false);
    internal static Choice? Read(string root)
    {
        var path=Path.Combine(root,PreferenceFile);if(!File.Exists(path)) return null;
        var value=JsonSerializer.Deserialize<Choice>(File.ReadAllText(path));
        // A file holding JSON null also fails this check, so callers get null only when the file
        // is missing.
        if(value?.Language is not "es" and not "en") throw new InvalidDataException("Invalid local language preference.");
        return value;
    }
    internal static void Select(string root,string language)
    {
        if(language is not "es" and not "en") throw new ArgumentException("Unsupported language.");
        var path=Path.Combine(root,"Zircon.ini");
        // Remembered so that ApplyDefaults keeps an existing chat translation setting instead of
        // forcing it off.
        var chatPreserved=File.Exists(path)&&HasEntry(File.ReadAllText(path),"Game","ChatTranslationLanguage");
        Save(root,new(language,true,chatPreserved));
    }
    private static void Save(string root,Choice value) =>
        WriteAtomic(Path.Combine(root,PreferenceFile),JsonSerializer.Serialize(value),new UTF8Encoding(false));
    internal static bool PreserveLocal(string relative,string root)
    {
        // Only the exact root-level names match, and Zircon.ini counts only once it exists
        // locally.
        var normalised=relative.Replace('/','\\');
        return normalised.Equals(PreferenceFile,StringComparison.OrdinalIgnoreCase)||
            (normalised.Equals("Zircon.ini",StringComparison.OrdinalIgnoreCase)&&File.Exists(Path.Combine(root,"Zircon.ini")));
    }

    internal static void ApplyDefaults(string root)
    {
        var choice=Read(root);if(choice==null) return;
        var path=Path.Combine(root,"Zircon.ini");
        // A deleted ini gets the defaults again even when nothing is pending.
        if(!choice.PendingDefaults&&File.Exists(path)) return;
        var source=File.Exists(path)?File.ReadAllText(path):"";
        var next=SetEntry(source,"Graphics","Language",choice.Language=="en"?"English":"Spanish");
        if(!choice.PreserveChatPreference||!HasEntry(source,"Game","ChatTranslationLanguage"))
            next=SetEntry(next,"Game","ChatTranslationLanguage","off");
        // Written as UTF-16 with a byte-order mark. The flag is cleared only after this write, so
        // a failed write is tried again on the next call.
        WriteAtomic(path,next,Encoding.Unicode);
        Save(root,choice with {PendingDefaults=false});
    }

    private static bool HasEntry(string source,string section,string key)
    {
        string? active=null;
        foreach(var raw in source.Replace("\r\n","\n").Split('\n'))
        {
            var line=raw.Trim();
            // Lines before the first header leave active null and never match.
            if(line.StartsWith('[')&&line.EndsWith(']')) active=line;
            var equal=line.IndexOf('=');
            if(active!=null&&equal>=0&&active.Equals("["+section+"]",StringComparison.OrdinalIgnoreCase)&&
                    line[..equal].Trim().Equals(key,StringComparison.OrdinalIgnoreCase)) return true;
        }
        return false;
    }

    internal static string SetEntry(string source,string section,string key,string value)
    {
        // CRLF files stay CRLF, and other files are rejoined with LF.
        var newline=source.Contains("\r\n",StringComparison.Ordinal)?"\r\n":"\n";
        var lines=source.Replace("\r\n","\n").Split('\n').ToList();
        bool active=false,seenSection=false,seen=false;int? lastSectionLine=null;
        for(var i=0;i<lines.Count;i++)
        {
            var trimmed=lines[i].Trim();
            if(trimmed.StartsWith('[')&&trimmed.EndsWith(']'))
            {
                // Marks the header that ends the first matching section, which is where a missing
                // key is inserted. For example, "[Game]\nA=1\n[Graphics]" gives index 2, so the
                // key lands just before [Graphics].
                if(active&&lastSectionLine==null) lastSectionLine=i;
                active=trimmed.Equals("["+section+"]",StringComparison.OrdinalIgnoreCase);
                seenSection|=active;
            }
            var equal=trimmed.IndexOf('=');
            if(active&&equal>=0&&trimmed[..equal].Trim().Equals(key,StringComparison.OrdinalIgnoreCase))
            {
                // Every matching line is rewritten as key=value, dropping its original spacing and
                // casing.
                lines[i]=key+"="+value;seen=true;
            }
        }
        if(!seen)
        {
            if(!seenSection)
            {
                // A blank line separates a new section from a non-empty last line.
                if(lines.Count>0&&lines[^1].Length>0)lines.Add("");
                lines.Add("["+section+"]");lines.Add(key+"="+value);
            }
            else lines.Insert(lastSectionLine??lines.Count,key+"="+value);
        }
        return string.Join(newline,lines);
    }

    private static void WriteAtomic(string path,string text,Encoding encoding)
    {
        // The temporary file sits beside the target. The finally block deletes it only if writing
        // or moving failed.
        var temp=path+".sakura-"+Guid.NewGuid().ToString("N");
        try{File.WriteAllText(temp,text,encoding);File.Move(temp,path,true);}
        finally{if(File.Exists(temp))File.Delete(temp);}
    }
}
