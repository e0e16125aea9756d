using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

public class ProgramTests
{
    static readonly string Script = Path.Combine(AppContext.BaseDirectory, "Conf", "diagnostico.ps1");

    // Lays the built program out in a new folder whose name holds a single quote.
    static string LayOut()
    {
        // The Guid folder keeps each test's layout apart.
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "it's");
        Directory.CreateDirectory(Path.Combine(dir, "tmp"));
        foreach (string f in new[] { "Program.dll", "Program.runtimeconfig.json" })
            File.Copy(Path.Combine(AppContext.BaseDirectory, f), Path.Combine(dir, f));
        return dir;
    }

    // Starts it as a user does, with the temp folder in the test's own, and returns its exit code.
    static int Run(string dir)
    {
        var psi = new ProcessStartInfo("dotnet", "Program.dll") { WorkingDirectory = dir };
        // On Unix, .NET takes the temp path from TMPDIR, so the program's work folder lands under
        // dir/tmp, where the test looks for it.
        psi.Environment["TMPDIR"] = Path.Combine(dir, "tmp");
        using var p = Process.Start(psi);
        p.WaitForExit();
        return p.ExitCode;
    }

    [Fact]
    public void RunsTheDiagnosticOnACopyInTheTempFolder()
    {
        string dir = LayOut(), conf = Path.Combine(dir, "Conf"), programas = Path.Combine(conf, "Programas");
        Directory.CreateDirectory(Path.Combine(conf, "Imagens"));
        Directory.CreateDirectory(programas);
        File.Copy(Script, Path.Combine(conf, "diagnostico.ps1"));
        File.WriteAllText(Path.Combine(conf, "Imagens", "logo.png"), "");
        File.WriteAllText(Path.Combine(programas, "setup.exe"), "");

        Assert.Equal(0, Run(dir));
        string work = Path.Combine(dir, "tmp", "TelvaZoDiagnostico");
        string report = Path.Combine(work, "diagnostico.txt"), text = "";
        // The report may still be written after the program exits, so poll every 100 ms, up to 600
        // tries (about 60 s), until it lists setup.exe.
        for (int i = 0; i < 600 && !text.Contains("setup.exe"); i++, Thread.Sleep(100))
            text = File.Exists(report) ? File.ReadAllText(report) : "";
        Assert.Contains(programas, text);
        Assert.Contains("setup.exe", text);
        Assert.True(File.Exists(Path.Combine(work, "Imagens", "logo.png")));
        // The file must hold the path alone, with no trailing newline.
        Assert.Equal(programas, File.ReadAllText(Path.Combine(conf, "programas-origem.txt")));
    }

    [Fact]
    public void FailsWithoutAScriptAndFallsBackBesideTheProgram()
    {
        string dir = LayOut();
        // With no script in Conf or beside the program, the exit code is 1.
        Assert.Equal(1, Run(dir));
        File.Copy(Script, Path.Combine(dir, "diagnostico.ps1"));
        Assert.Equal(0, Run(dir));
        Assert.True(Directory.Exists(Path.Combine(dir, "Programas")));
    }
}
