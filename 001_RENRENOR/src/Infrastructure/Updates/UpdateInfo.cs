namespace RENRENOR.Infrastructure.Updates;

public sealed class UpdateInfo
{
}

