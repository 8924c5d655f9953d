/*
 * Hands an app update or a new installer to a helper script that outlives the current process.
 * Launch writes a PowerShell script to a uniquely named temp file and starts it hidden. That
 * script waits for the given process to exit, stops the app's processes, copies the staged files
 * over the install folder with robocopy, checks the result and restarts the app. LaunchInstaller
 * does the same with a batch file that ends the app's processes and starts an installer. Neither
 * method waits for its script, and each script deletes itself.
 */
using Detour.Core.Constants;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Detour.Infrastructure;

public static class AppUpdateApplier
{
    public static void Launch(string sourceDir, string targetDir, int waitPid, string expectedVersion)
    {
        const string appName = "Detour";
        string exePath = Path.Combine(targetDir, appName + ".exe");
        string dllPath = Path.Combine(targetDir, appName + ".dll");
        // The script appends to this log with Add-Content, so each run adds its timestamped lines
        // after those of earlier runs.
        string logDir = Path.Combine(AppDataPaths.Root, "logs");
        Directory.CreateDirectory(logDir);
        string logPath = Path.Combine(logDir, "update-last.log");
        string scriptPath = Path.Combine(
            Path.GetTempPath(),
            appName,
            $"apply-update-{Guid.NewGuid():N}.ps1");
        Directory.CreateDirectory(Path.GetDirectoryName(scriptPath)!);

        string script = BuildApplyScript(
            sourceDir,
            targetDir,
            waitPid,
            expectedVersion,
            appName,
            exePath,
            dllPath,
            logPath,
            scriptPath);
        // With a byte order mark Windows PowerShell reads the script as UTF-8, not in the ANSI code page.
        File.WriteAllText(scriptPath, script, new UTF8Encoding(true));

        // The method returns once PowerShell has started, and copying only begins after waitPid
        // has exited, so the calling process can shut down right after this call.
        ProcessStartInfo startInfo = new()
        {
            FileName = "powershell.exe",
            Arguments =
                $"-NoProfile -ExecutionPolicy Bypass -WindowStyle Hidden -File \"{scriptPath}\"",
            UseShellExecute = false,
            CreateNoWindow = true
        };
        Process.Start(startInfo);
    }

    /// <summary>
    /// The batch file waits for waitPid, force-kills the app's processes, and then starts the
    /// installer. It deletes itself afterwards through %~f0. It is written as UTF-8, which cmd
    /// reads after chcp 65001, so a non-ASCII installer path survives.
    /// </summary>
    public static void LaunchInstaller(string installerPath, int waitPid)
    {
        string scriptPath = Path.Combine(
            Path.GetTempPath(),
            "Detour",
            $"run-installer-{Guid.NewGuid():N}.cmd");
        Directory.CreateDirectory(Path.GetDirectoryName(scriptPath)!);

        string content = $"""
            @echo off
            chcp 65001 >NUL
            powershell -NoProfile -WindowStyle Hidden -Command "Wait-Process -Id {waitPid} -ErrorAction SilentlyContinue; Start-Sleep -Seconds 2"
            taskkill /F /IM winws.exe /T 2>NUL
            taskkill /F /IM Detour.exe /T 2>NUL
            taskkill /F /IM ClearPath.exe /T 2>NUL
            start "" "{installerPath}"
            del "%~f0"
            """;
        // Without an encoding argument the text is written as UTF-8 with no byte order mark, which
        // cmd would otherwise read as part of the first command.
        File.WriteAllText(scriptPath, content);

        ProcessStartInfo startInfo = new(scriptPath)
        {
            UseShellExecute = true,
            WindowStyle = ProcessWindowStyle.Hidden,
            CreateNoWindow = true
        };
        Process.Start(startInfo);
    }

    private static string BuildApplyScript(
        string sourceDir,
        string targetDir,
        int waitPid,
        string expectedVersion,
        string appName,
        string exePath,
        string dllPath,
        string logPath,
        string scriptPath)
    {
        // Every embedded path goes through EscapePs into a single-quoted PowerShell literal, so a
        // $ or backtick in a path is not expanded. Robocopy exit codes below 8 mean the copy
        // worked. Up to 12 attempts are made; each retries a locked file twice with 2-second
        // waits, then the script pauses 2 seconds. /IS and /IT copy files even when they look
        // unchanged. A failed copy restarts the old exe and exits with 8, and a missing exe or dll
        // exits with 9. A version mismatch is only logged, and the app still starts. The finally
        // block removes the script in every case.
        return $$"""
            $ErrorActionPreference = 'Continue'
            $logPath = '{{EscapePs(logPath)}}'
            $sourceDir = '{{EscapePs(sourceDir)}}'
            $targetDir = '{{EscapePs(targetDir)}}'
            $exePath = '{{EscapePs(exePath)}}'
            $dllPath = '{{EscapePs(dllPath)}}'
            $expectedVersion = '{{EscapePs(expectedVersion)}}'
            $scriptPath = '{{EscapePs(scriptPath)}}'

            function Write-Log([string]$Message) {
                $line = "[$(Get-Date -Format 'yyyy-MM-dd HH:mm:ss')] $Message"
                Add-Content -Path $logPath -Value $line -Encoding UTF8
            }

            try {
                Write-Log "Update start. Expected=$expectedVersion"
                Write-Log "Source=$sourceDir"
                Write-Log "Target=$targetDir"

                Wait-Process -Id {{waitPid}} -ErrorAction SilentlyContinue
                Write-Log "Process {{waitPid}} exited"
                Start-Sleep -Seconds 2

                foreach ($image in @('{{appName}}', 'ClearPath', 'winws')) {
                    Stop-Process -Name $image -Force -ErrorAction SilentlyContinue
                }

                Start-Sleep -Seconds 2

                $robocopyOk = $false
                for ($attempt = 1; $attempt -le 12; $attempt++) {
                    Write-Log "Robocopy attempt $attempt"
                    & robocopy.exe $sourceDir $targetDir /E /IS /IT /R:2 /W:2 /NP /NDL /NFL /NJH /NJS | Out-Null
                    $code = $LASTEXITCODE
                    Write-Log "Robocopy exit code: $code"
                    if ($code -lt 8) {
                        $robocopyOk = $true
                        break
                    }
                    Start-Sleep -Seconds 2
                }

                if (-not $robocopyOk) {
                    Write-Log "Robocopy failed after retries"
                    if (Test-Path -LiteralPath $exePath) {
                        Write-Log "Starting previous install after failed update"
                        Start-Process -FilePath $exePath -WorkingDirectory $targetDir
                    }
                    exit 8
                }

                if (-not (Test-Path -LiteralPath $exePath)) {
                    Write-Log "Executable missing after copy"
                    exit 9
                }

                if (-not (Test-Path -LiteralPath $dllPath)) {
                    Write-Log "Assembly missing after copy"
                    exit 9
                }

                $actualVersion = $null
                try {
                    $assemblyName = [System.Reflection.AssemblyName]::GetAssemblyName($dllPath)
                    $actualVersion = $assemblyName.Version.ToString(3)
                }
                catch {
                    Write-Log "Failed to read assembly version: $($_.Exception.Message)"
                }

                if ($actualVersion) {
                    Write-Log "Installed assembly version: $actualVersion"
                    if ($actualVersion -ne $expectedVersion) {
                        Write-Log "Version mismatch after copy (actual=$actualVersion expected=$expectedVersion)"
                    }
                }

                Write-Log "Starting app"
                Start-Process -FilePath $exePath -WorkingDirectory $targetDir
            }
            finally {
                Remove-Item -LiteralPath $scriptPath -Force -ErrorAction SilentlyContinue
            }
            """;
    }

    /// <summary>
    /// Doubling a single quote is the only escaping a single-quoted PowerShell string needs: C:\a'b
    /// becomes C:\a''b.
    /// </summary>
    private static string EscapePs(string value) =>
        value.Replace("'", "''");
}
