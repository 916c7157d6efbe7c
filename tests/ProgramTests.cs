/*
 * Tests the built program end to end by running it as a separate mono process in a temporary home
 * directory. Each test then checks one visible effect: the certificate in mono's personal store,
 * the rewritten settings file, the exit code, the console output or the dated log file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Xunit;

// Runs the built DalriDor.exe under mono, as a user does, in a fresh home and working directory.
public class ProgramTests
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own empty directory.
    /// </summary>
    readonly string home = Directory.CreateTempSubdirectory().FullName;
    string Settings => Path.Combine(home, ".config", "SIGNificant Client");
    string Log => Path.Combine(home, DateTime.Now.ToString("yyyyMMdd") + "-DalriDor.log");

    (int Code, string Output) Run()
    {
        // Maps the test build folder onto the program's build folder by swapping tests/bin for
        // src/bin and net10.0 for net48.
        var exe = AppContext.BaseDirectory.Replace("tests/bin", "src/bin").Replace("net10.0", "net48") + "DalriDor.exe";
        var start = new ProcessStartInfo("mono", exe) { WorkingDirectory = home, RedirectStandardInput = true, RedirectStandardOutput = true };
        start.Environment["HOME"] = home;
        start.Environment["MONO_IOMAP"] = "all";
        // Without this, the program's config locations could resolve outside the temporary HOME
        // that Settings and the certs path expect.
        start.Environment.Remove("XDG_CONFIG_HOME");
        using var process = Process.Start(start);
        // Closing input gives the program end of input, so a key prompt cannot block the run.
        process.StandardInput.Close();
        // Output is read fully before waiting, so a full pipe cannot stall the child.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output);
    }

    [Fact]
    public void InstallsCertificateIntoPersonalStore()
    {
        var output = Run().Output;
        var cert = X509CertificateLoader.LoadCertificateFromFile(Assert.Single(Directory.GetFiles(Path.Combine(home, ".config/.mono/certs/My"))));
        Assert.Contains($"Subject is: '{cert.Subject}'", output);
        Assert.Contains($"Issuer is:  '{cert.Issuer}'", output);
    }

    [Fact]
    public void WritesShippedUserXmlInEachCase()
    {
        var shipped = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "user.xml"));
        var file = Path.Combine(Settings, "user.xml");
        Run();
        Assert.Equal(shipped, File.ReadAllText(file));
        // The file is checked after a fresh run, after being overwritten and after deletion.
        File.WriteAllText(file, "other");
        Run();
        Assert.Equal(shipped, File.ReadAllText(file));
        File.Delete(file);
        Run();
        Assert.Equal(shipped, File.ReadAllText(file));
    }

    [Fact]
    public void SuccessAppendsToDaysLogAndReturnsOne()
    {
        File.WriteAllText(Log, "earlier\n");
        Assert.Equal(1, Run().Code);
        var log = File.ReadAllText(Log);
        Assert.StartsWith("earlier\n", log);
        Assert.Contains("effettuato con successo", log);
    }

    [Fact]
    public void FailurePromptsLogsAndReturnsMinusOne()
    {
        // A directory at the file's path makes writing user.xml fail.
        Directory.CreateDirectory(Path.Combine(Settings, "user.xml"));
        var (code, output) = Run();
        // On Unix the exit status keeps only the low byte, so -1 is seen as 255.
        Assert.Equal(255, code);
        Assert.Contains("Premi un tasto per uscire", output);
        Assert.Contains("Exception", File.ReadAllText(Log));
    }
}
