// Stand-in for the maker's Ixtalor.ShellProvider library, which no registry serves.
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtalor.ShellProvider.Helpers
{
    public static class OperatingSystemHelper
    {
        public static PlatformID GetCurrentOS()
        {
            return OperatingSystem.IsWindows() ? PlatformID.Win32NT : PlatformID.Unix;
        }
    }
}

namespace Ixtalor.ShellProvider.Languages
{
    using Ixtalor.ShellProvider.Helpers;

    /// <summary>
    /// Runs a command with bash -c (cmd /c on Windows), handing on each output line as it comes.
    /// </summary>
    public static class ShellRunner
    {
        public static async Task<int> Run(string command, Action<string> onOutput, Action<string> onError, CancellationToken cancellationToken)
        {
            var windows = OperatingSystemHelper.GetCurrentOS() == PlatformID.Win32NT;
            var startInfo = new ProcessStartInfo(windows ? "cmd" : "bash")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            startInfo.ArgumentList.Add(windows ? "/c" : "-c");
            startInfo.ArgumentList.Add(command);

            using var process = new Process { StartInfo = startInfo };
            process.OutputDataReceived += (_, e) => { if (e.Data is not null) onOutput(e.Data); };
            process.ErrorDataReceived += (_, e) => { if (e.Data is not null) onError(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            try
            {
                await process.WaitForExitAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                process.Kill(true);
                throw;
            }

            return process.ExitCode;
        }
    }
}
