namespace RENRENOR.Infrastructure.Backup;

public sealed class CompanyBackupInfo
{
}

