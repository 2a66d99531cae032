/*
 * Plain data carriers for the licensing service. LicenseState is the evaluated result shown by the
 * main window (active flag, reason, source, expiry and days left). LicenseInfo is the persisted
 * licence record as returned by LicensingService.LoadLicense. Neither type decides anything.
 */
using System.Collections.Generic;

namespace RENRENOR.Infrastructure.Licensing;

public sealed class LicenseState
{
    public bool Active { get; set; }
    public string MachineId { get; set; } = "";
    public string Reason { get; set; } = "";
    public string ExpiryDate { get; set; } = "";
    public string LicensedTo { get; set; } = "";
    public int DaysLeft { get; set; }
    public string Source { get; set; } = "";
    public bool IsTrial { get; set; }
    public Dictionary<string, bool> Modules { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}

public sealed class LicenseInfo
{
    public string MachineId { get; set; } = "";
    public string? LicenseKey { get; set; }
    public string? LicensedTo { get; set; }
    public bool IsLicensed { get; set; }
    public string? InstallDate { get; set; }
    public string? ExpiryDate { get; set; }
    public bool IsTrial { get; set; }
    public bool TrialExpired { get; set; }
    public int? Days { get; set; }
    public string? LastCheck { get; set; }
    public string? ActivatedAt { get; set; }
    public Dictionary<string, bool> Modules { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}
