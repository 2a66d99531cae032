/*
 * The scheduled backup. The app starts it once; a timer then checks every minute whether the
 * schedule saved in the settings is due (enabled, and no scheduled run yet or the last one at least
 * BackupScheduleIntervalDays ago), runs the backup job that the view model hands it, and stores the
 * run time in LastScheduledBackupUtc. RunBackups is the job itself, shared with the backup buttons:
 * an archive in Backup_Arhive for each company, sent to the VPS when the destination asks for it
 * (0 = local, 1 = VPS, 2 = local + VPS; the VPS upload sends the local archive, which stays).
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RENRENOR.Core;
using RENRENOR.Infrastructure.Settings;

namespace RENRENOR.Infrastructure.Backup;

public sealed class BackupSchedulerService : IDisposable
{
    /// <summary>Runs the job for the settings; false when it could not start (e.g. another backup runs).</summary>
    private readonly Func<AppSettings, Task<bool>> _runBackup;
    private readonly Action<string>? _log;
    private Timer? _timer;
    private int _running;

    public BackupSchedulerService(Func<AppSettings, Task<bool>> runBackup, Action<string>? log = null)
    {
        _runBackup = runBackup;
        _log = log;
    }

    /// <summary>Raised after each scheduled run, so the schedule status can be shown again.</summary>
    public event Action? RunCompleted;

    public void Start() =>
        _timer ??= new Timer(_ => _ = TickAsync(), null, TimeSpan.FromSeconds(30), TimeSpan.FromMinutes(1));

    public static bool IsDue(AppSettings settings, DateTime utcNow) =>
        settings.BackupScheduleEnabled && (NextRunUtc(settings) is not { } next || utcNow >= next);

    /// <summary>Null when the schedule is off or has never run (then it is due at once).</summary>
    public static DateTime? NextRunUtc(AppSettings settings) =>
        settings.BackupScheduleEnabled
            ? settings.LastScheduledBackupUtc?.AddDays(Math.Max(1, settings.BackupScheduleIntervalDays))
            : null;

    public sealed class RunResult
    {
        public int Created { get; set; }
        public int Uploaded { get; set; }
        public List<string> Errors { get; } = new();
    }

    /// <summary>One company's failure is logged and listed; the others still run.</summary>
    public static RunResult RunBackups(string sagaRootPath, IEnumerable<SagaCompany> companies, int destinationIndex, VpsConnectionOptions? vps, Action<string>? log = null)
    {
        var result = new RunResult();
        foreach (var company in companies)
        {
            try
            {
                var zip = BackupService.CreateBackup(sagaRootPath, company, log);
                result.Created++;
                if (destinationIndex >= 1)
                {
                    SftpBackupService.Upload(vps ?? new VpsConnectionOptions(), zip, BackupService.GetCompanyKey(company), log);
                    result.Uploaded++;
                }
            }
            catch (Exception ex)
            {
                result.Errors.Add(company.Name + ": " + ex.Message);
                log?.Invoke($"Backup eșuat pentru „{company.Name}”: {ex.Message}");
            }
        }

        return result;
    }

    private async Task TickAsync()
    {
        if (Interlocked.Exchange(ref _running, 1) == 1)
        {
            return;
        }

        try
        {
            var settings = AppSettingsService.Load();
            if (!IsDue(settings, DateTime.UtcNow))
            {
                return;
            }

            _log?.Invoke("Backup programat: pornire…");
            if (await _runBackup(settings).ConfigureAwait(false))
            {
                settings.LastScheduledBackupUtc = DateTime.UtcNow;
                AppSettingsService.Save(settings);
                RunCompleted?.Invoke();
            }
        }
        catch (Exception ex)
        {
            _log?.Invoke("Backup programat eșuat: " + ex.Message);
        }
        finally
        {
            Interlocked.Exchange(ref _running, 0);
        }
    }

    public void Dispose() => _timer?.Dispose();
}
