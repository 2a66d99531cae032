namespace RENRENOR.Infrastructure.Backup;

public sealed class BackupSchedulerService
{
}

