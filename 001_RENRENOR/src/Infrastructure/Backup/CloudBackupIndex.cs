namespace RENRENOR.Infrastructure.Backup;

public sealed class CloudBackupIndex
{
    public sealed class Entry
    {
    }
}
