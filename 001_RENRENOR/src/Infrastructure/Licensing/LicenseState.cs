namespace RENRENOR.Infrastructure.Licensing;

public sealed class LicenseState
{
}

public sealed class LicenseInfo
{
}

