/*
 * The settings page: loading the saved settings into the page at start-up, saving them (SAGA root,
 * notifications, backup threshold, VPS and SMTP with their passwords protected), the SAGA root
 * picked in the folder picker, the optional module switches persisted as soon as they change, and
 * the SMTP server test. The mail options built here also serve the payment-order e-mail.
 */
using RENRENOR.Infrastructure;
using RENRENOR.Infrastructure.PaymentOrders;
using RENRENOR.Infrastructure.Settings;
using System.ComponentModel;

namespace RENRENOR;

public sealed partial class MainViewModel : INotifyPropertyChanged
{
    // --- Setări e-mail (SMTP) ---
    public string SettingsMailSmtpHost { get => _settingsMailSmtpHost; set { _settingsMailSmtpHost = value ?? ""; OnPropertyChanged(); } }
    public int SettingsMailSmtpPort { get => _settingsMailSmtpPort; set { _settingsMailSmtpPort = value > 0 ? value : 587; OnPropertyChanged(); } }
    public string SettingsMailSmtpUsername { get => _settingsMailSmtpUsername; set { _settingsMailSmtpUsername = value ?? ""; OnPropertyChanged(); } }
    public string SettingsMailSmtpPassword { get => _settingsMailSmtpPassword; set { _settingsMailSmtpPassword = value ?? ""; OnPropertyChanged(); } }
    public string SettingsMailFrom { get => _settingsMailFrom; set { _settingsMailFrom = value ?? ""; OnPropertyChanged(); } }
    public string SettingsMailSmtpSecurity { get => _settingsMailSmtpSecurity; set { _settingsMailSmtpSecurity = value ?? "tls"; OnPropertyChanged(); } }
    public bool SettingsMailSmtpUseSsl { get => _settingsMailSmtpUseSsl; set { _settingsMailSmtpUseSsl = value; OnPropertyChanged(); } }
    public string SettingsMailTestStatusText { get => _settingsMailTestStatusText; set { _settingsMailTestStatusText = value ?? ""; OnPropertyChanged(); } }

    /// <summary>The days of each schedule interval that the Settings page offers, by BackupScheduleIntervalIndex.</summary>
    private static readonly int[] BackupScheduleIntervalDays = [1, 7, 30];

    /// <summary>While the SMTP test runs its button is disabled.</summary>
    public bool IsMailTestBusy
    {
        get => _isMailTestBusy;
        set { _isMailTestBusy = value; OnPropertyChanged(); (TestMailServerCommand as RelayCommand)?.RaiseCanExecuteChanged(); }
    }

    /// <summary>
    /// Runs in the constructor before the first scan: the working SAGA root is set through its
    /// field, so no rescan starts here, and the module switches through theirs, so nothing is
    /// persisted back while loading. _settingsHydrated is set last.
    /// </summary>
    private void LoadSettingsIntoUi()
    {
        var s = AppSettingsService.Load();
        _sagaRootPath = s.SagaRootPath;
        SettingsSagaRootPath = s.SagaRootPath;
        SettingsMinimizeToTray = s.MinimizeToTrayEnabled;
        SettingsNotifyOnActionComplete = s.NotifyOnActionComplete;
        SettingsNotifyMissingBackup = s.NotifyMissingBackup;
        SettingsNotifyLicenseExpiringSoon = s.NotifyLicenseExpiringSoon;
        _settingsBackupStaleDaysIndex = s.BackupStaleDays == 7 ? 0 : s.BackupStaleDays == 30 ? 2 : 1;
        _settingsModulePortfolioEnabled = s.ModulePortfolioEnabled;
        _settingsModuleCloneEnabled = s.ModuleCloneEnabled;
        BackupScheduleEnabled = s.BackupScheduleEnabled;
        BackupScheduleScopeIndex = s.BackupScheduleScopeIndex;
        BackupScheduleIntervalIndex = Math.Max(0, Array.IndexOf(BackupScheduleIntervalDays, s.BackupScheduleIntervalDays));
        BackupDestinationIndex = s.BackupDestinationIndex;

        SettingsVpsHost = s.VpsHost;
        SettingsVpsPort = s.VpsPort;
        SettingsVpsUsername = s.VpsUsername;
        SettingsVpsPassword = AppSettingsService.UnprotectSecret(s.VpsPasswordProtected);
        SettingsVpsPrivateKeyPath = s.VpsPrivateKeyPath;
        SettingsVpsRemotePath = s.VpsRemotePath;

        SettingsMailSmtpHost = s.MailSmtpHost;
        SettingsMailSmtpPort = s.MailSmtpPort;
        SettingsMailSmtpUsername = s.MailSmtpUsername;
        SettingsMailSmtpPassword = AppSettingsService.UnprotectSecret(s.MailSmtpPasswordProtected);
        SettingsMailFrom = s.MailFrom;
        SettingsMailSmtpUseSsl = s.MailSmtpUseSsl;
        SettingsMailSmtpSecurity = s.MailSmtpSecurity;
        _settingsHydrated = true;
    }

    /// <summary>
    /// Writes the page into the saved settings. A changed SAGA root becomes the working root,
    /// which rescans the companies.
    /// </summary>
    private void SaveSettings()
    {
        try
        {
            var s = AppSettingsService.Load();
            s.SagaRootPath = SettingsSagaRootPath;
            s.MinimizeToTrayEnabled = SettingsMinimizeToTray;
            s.NotifyOnActionComplete = SettingsNotifyOnActionComplete;
            s.NotifyMissingBackup = SettingsNotifyMissingBackup;
            s.NotifyLicenseExpiringSoon = SettingsNotifyLicenseExpiringSoon;
            s.BackupStaleDays = BackupStaleDaysValue;
            s.ModulePortfolioEnabled = SettingsModulePortfolioEnabled;
            s.ModuleCloneEnabled = SettingsModuleCloneEnabled;
            s.BackupScheduleEnabled = BackupScheduleEnabled;
            s.BackupScheduleScopeIndex = BackupScheduleScopeIndex;
            s.BackupScheduleIntervalDays = BackupScheduleIntervalDays[Math.Clamp(BackupScheduleIntervalIndex, 0, BackupScheduleIntervalDays.Length - 1)];
            s.BackupDestinationIndex = BackupDestinationIndex;

            s.VpsHost = SettingsVpsHost.Trim();
            s.VpsPort = SettingsVpsPort;
            s.VpsUsername = SettingsVpsUsername.Trim();
            s.VpsPasswordProtected = AppSettingsService.ProtectSecret(SettingsVpsPassword);
            s.VpsPrivateKeyPath = SettingsVpsPrivateKeyPath.Trim();
            s.VpsRemotePath = SettingsVpsRemotePath.Trim();

            s.MailSmtpHost = SettingsMailSmtpHost.Trim();
            s.MailSmtpPort = SettingsMailSmtpPort;
            s.MailSmtpUsername = SettingsMailSmtpUsername.Trim();
            s.MailSmtpPasswordProtected = AppSettingsService.ProtectSecret(SettingsMailSmtpPassword);
            s.MailFrom = SettingsMailFrom.Trim();
            s.MailSmtpUseSsl = SettingsMailSmtpUseSsl;
            s.MailSmtpSecurity = SettingsMailSmtpSecurity;
            AppSettingsService.Save(s);

            SettingsSagaRootPath = s.SagaRootPath;
            SagaRootPath = s.SagaRootPath;
            UpdateBackupScheduleStatus();
            SettingsStatusText = "Setările au fost salvate.";
        }
        catch (Exception ex)
        {
            SettingsStatusText = "Setările nu au putut fi salvate: " + ex.Message;
        }
    }

    /// <summary>
    /// The folder chosen in the picker is saved at once as the SAGA root and becomes the working
    /// root (which rescans the companies).
    /// </summary>
    private void StoreSagaRoot(string path)
    {
        SettingsSagaRootPath = path;
        var s = AppSettingsService.Load();
        s.SagaRootPath = SettingsSagaRootPath;
        AppSettingsService.Save(s);
        SagaRootPath = s.SagaRootPath;
        SettingsStatusText = "Calea SAGA a fost salvată: " + s.SagaRootPath;
    }

    /// <summary>
    /// Called by the module switches on each change; skipped while LoadSettingsIntoUi fills them.
    /// </summary>
    private void PersistOptionalModuleFlags()
    {
        if (!_settingsHydrated) return;
        var s = AppSettingsService.Load();
        s.ModulePortfolioEnabled = _settingsModulePortfolioEnabled;
        s.ModuleCloneEnabled = _settingsModuleCloneEnabled;
        AppSettingsService.Save(s);
    }

    /// <summary>The SMTP settings as the page holds them now, saved or not.</summary>
    private PaymentOrderMailOptions BuildMailOptions() => new(
        SettingsMailSmtpHost.Trim(), SettingsMailSmtpPort, SettingsMailSmtpUsername.Trim(), SettingsMailSmtpPassword,
        SettingsMailFrom.Trim(), SettingsMailSmtpUseSsl, SettingsMailSmtpSecurity);

    /// <summary>Connects to the configured SMTP server and reports its greeting or the error.</summary>
    private async void TestMailServerAsync()
    {
        if (IsMailTestBusy) return;
        var options = BuildMailOptions();
        if (string.IsNullOrWhiteSpace(options.Host))
        {
            SettingsMailTestStatusText = "Completează serverul SMTP.";
            return;
        }

        IsMailTestBusy = true;
        SettingsMailTestStatusText = $"Se conectează la {options.Host}:{options.Port}…";
        try
        {
            var greeting = await PaymentOrderMailer.TestConnectionAsync(options);
            SettingsMailTestStatusText = $"Conexiune reușită la {options.Host}:{options.Port} — {greeting}";
        }
        catch (Exception ex)
        {
            SettingsMailTestStatusText = "Test eșuat: " + PaymentOrderMailer.Describe(ex);
        }
        finally
        {
            IsMailTestBusy = false;
        }
    }
}
