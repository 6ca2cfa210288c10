using System;
using System.Diagnostics;
using System.IO;

// Runs a built program as its own process, as a user does.
static class Runner
{
    // Copies the program's built files into a new temporary folder and returns that folder.
    public static string Install(string program)
    {
        string dir = Directory.CreateTempSubdirectory("prog").FullName;
        foreach (string ending in new[] { ".dll", ".runtimeconfig.json", ".deps.json" })
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, program + ending), Path.Combine(dir, program + ending));
        }
        return dir;
    }

    // Runs "dotnet <program>.dll args" in workDir and returns all it printed. With typed input
    // it runs under a terminal (script), since Console.ReadKey throws on redirected input.
    public static string Run(string appDir, string program, string workDir, string args, string typed = null)
    {
        string dll = Path.Combine(appDir, program + ".dll");
        string command = "dotnet " + dll + " " + args;
        var start = typed == null
            ? new ProcessStartInfo("dotnet", dll + " " + args)
            : new ProcessStartInfo("script", new[] { "-qec", command, "/dev/null" });
        start.WorkingDirectory = workDir;
        start.RedirectStandardInput = true;
        start.RedirectStandardOutput = true;
        start.RedirectStandardError = true;
        using var process = Process.Start(start);
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        process.StandardInput.Write(typed ?? "");
        process.StandardInput.Close();
        if (!process.WaitForExit(60000))
        {
            process.Kill(true);
            throw new TimeoutException(command + " did not end");
        }
        return output.Result + error.Result;
    }
}
