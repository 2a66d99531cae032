namespace RENRENOR.Infrastructure.About;

public sealed class AboutInfo
{
}

