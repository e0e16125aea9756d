using System;
using System.IO;
using System.Diagnostics;

class Program
{
    private static void CopyDir(string s, string d)
    {
        Directory.CreateDirectory(d);
        foreach (string f in Directory.GetFiles(s))
            try { File.Copy(f, Path.Combine(d, Path.GetFileName(f)), true); } catch { }
        foreach (string dir in Directory.GetDirectories(s))
            CopyDir(dir, Path.Combine(d, Path.GetFileName(dir)));
    }

    static int Main()
    {
        // Values are placed inside single-quoted PowerShell strings, so each quote is doubled, and
        // null becomes empty.
        string Esc(string s) { return (s ?? "").Replace("'", "''"); }
        try
        {
            string baseDir = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // Estrutura: EXE + Conf\diagnostico.ps1 + Conf\Imagens + Conf\Programas
            // Fallback: EXE + diagnostico.ps1 na mesma pasta
            string configDir = Path.Combine(baseDir, "Conf");
            string scriptSrc = Path.Combine(configDir, "diagnostico.ps1");
            if (!File.Exists(scriptSrc))
            {
                // In the fallback, Imagens and Programas also resolve beside the EXE.
                configDir = baseDir;
                scriptSrc = Path.Combine(baseDir, "diagnostico.ps1");
            }
            if (!File.Exists(scriptSrc)) return 1;

            string programasDir = Path.GetFullPath(Path.Combine(configDir, "Programas"));
            try { Directory.CreateDirectory(programasDir); } catch { }

            string work = Path.Combine(Path.GetTempPath(), "TelvaZoDiagnostico");
            Directory.CreateDirectory(work);

            File.Copy(scriptSrc, Path.Combine(work, "diagnostico.ps1"), true);
            string imgsSrc = Path.Combine(configDir, "Imagens");
            if (Directory.Exists(imgsSrc))
                CopyDir(imgsSrc, Path.Combine(work, "Imagens"));

            File.WriteAllText(Path.Combine(work, "programas-origem.txt"), programasDir);
            // The config folder may be read-only, so only the temp copy is required.
            try { File.WriteAllText(Path.Combine(configDir, "programas-origem.txt"), programasDir); } catch { }

            string inner = "$env:TELVAZO_PROGRAMAS='" + Esc(programasDir) + "'; " +
                           "Set-Location '" + Esc(work) + "'; " +
                           "& '" + Esc(Path.Combine(work, "diagnostico.ps1")) + "'";

            var psi = new ProcessStartInfo
            {
                FileName = "powershell.exe",
                Arguments = "-NoProfile -ExecutionPolicy Bypass -WindowStyle Hidden -Command \"" + inner.Replace("\"", "\\\"") + "\"",
                UseShellExecute = true,
                Verb = "runas",
                WorkingDirectory = work,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            // Asks for elevation; if that throws, for example when the UAC prompt is refused, it
            // retries unelevated.
            try { Process.Start(psi); }
            catch
            {
                psi.Verb = null;
                Process.Start(psi);
            }
            // Returns once started, without waiting for the script.
            return 0;
        }
        catch { return 1; }
    }
}
