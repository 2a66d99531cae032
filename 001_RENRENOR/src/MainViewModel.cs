/*
 * Main-window view model that holds every bindable value of the assistant and raises
 * PropertyChanged so the bound UI refreshes. Licence data comes from _lic and passes through
 * ApplyLicenseState into the display texts and into IsRestricted. IsRestricted, together with
 * IsBusy and IsCloneBusy, decides CanOperate, so any change to those flags must be followed by a
 * CanExecuteChanged raise on the affected commands. Many setters start follow-up work as soon as
 * they are assigned: rescanning companies, refiltering, refreshing module counts, backup status
 * and bank accounts, invalidating the clone preview, or remapping a parsed bank statement.
 */
using Microsoft.UI.Xaml.Media;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Windows.Input;
using RENRENOR.Core;
using RENRENOR.Infrastructure;
using RENRENOR.Infrastructure.Backup;
using RENRENOR.Infrastructure.BankStatement;
using RENRENOR.Infrastructure.Clone;
using RENRENOR.Infrastructure.Licensing;
using RENRENOR.Infrastructure.Notifications;
using RENRENOR.Infrastructure.PaymentOrders;
using RENRENOR.Infrastructure.Portfolio;
using RENRENOR.Infrastructure.Reporting;
using RENRENOR.Infrastructure.Updates;

namespace RENRENOR;

[SupportedOSPlatform("windows10.0.19041.0")]
public sealed partial class MainViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Position picked in the portfolio filter; the PortfolioFilterIndex setter rebuilds
    /// FilteredPortfolioAlerts from it on every assignment.
    /// </summary>
    private int _portfolioFilterIndex;
    private SagaCompany? _selectedCloneSource;
    /// <summary>
    /// Account that a parsed bank statement is mapped onto; changing it through SelectedBankAccount
    /// triggers a remap of the statement.
    /// </summary>
    private BankAccountItem? _selectedBankAccount;
    private CompanyBackupInfo? _selectedBackupRow;
    private int _backupScheduleIntervalIndex;
    private bool _backupScheduleEnabled;
    private int _backupScheduleScopeIndex;
    private bool _isBackupBusy;
    private bool _selectedCompanyBackupMissing;
    private UpdateInfo? _pendingUpdate;
    private bool _updateAvailable;
    private bool _updateBusy;
    private Stopwatch? _telemetryOperationTimer;
    private string? _telemetryCompanyName;
    /// <summary>
    /// Backing value for IsRestricted; it is true while the applied licence state is not active,
    /// and CanOperate refuses work while it is set.
    /// </summary>
    private bool _isRestricted;
    private bool _licenseBusy;
    private bool _settingsMinimizeToTray;
    private bool _settingsModulePortfolioEnabled;
    private bool _settingsModuleCloneEnabled;
    private bool _settingsHydrated;
    private bool _forceBankStatementExport;
    private bool _hasBankCreditLineStatements;
    private bool _bankStatementTotalsMismatch;
    private bool _isBankStatementBusy;
    private bool _bankStatementSelectionQuiet;
    /// <summary>
    /// Rows from the bank-statement journal held between steps of the import.
    /// </summary>
    private List<BankJournalRow>? _pendingBankStatementRows;
    private BankStatementParseResult? _lastBankStatementParse;
    private PaymentOrderDocument? _selectedPaymentOrder;
    private PaymentOrderCompany? _selectedPaymentOrderCompany;
    private bool _isPaymentOrderCompanyLookupBusy;
    private PaymentOrderCatalogItem? _selectedPaymentOrderTreasury;
    private PaymentOrderCatalogItem? _selectedPaymentOrderObligation;
    private bool _paymentOrderIsValid;
    private bool _paymentOrderValidationQuiet;
    private bool _paymentOrderIsSaved;
    private ImageSource? _paymentOrderBarcodeImage;
    private bool _isMailTestBusy;
    private bool _isPaymentOrderEmailBusy;
    private BackupSchedulerService? _backupScheduler;
    private bool _portfolioAnafScanRunning;
    private bool _portfolioFiscalToastShown;
    private bool _portfolioHasAlerts;
    private bool _isCloneBusy;
    private bool _clonePreviewReady;
    private bool _homeBackupAlert;
    /// <summary>
    /// Backing value for SelectedCompany, whose setter refreshes several company-dependent views on
    /// every assignment.
    /// </summary>
    private SagaCompany? _selectedCompany;
    private bool _cuiValidatorHasResult;
    private bool _cuiValidatorIsInvalid;
    private bool _cuiInfoIsLoading;
    private bool _cuiInfoHasData;
    private bool _cuiInfoHasWarnings;
    private bool _cuiInfoHasBilant;
    private bool _cuiInfoHasNoBilant;
    private bool _cuiInfoPlatitorTvaBool;
    private bool _cuiInfoTvaIncasareBool;
    private bool _cuiInfoSplitTvaBool;
    private bool _cuiInfoInactivBool;
    private bool _cuiInfoEFacturaBool;
    private bool _isBusy;
    private int _progressValue;
    private int _moduleCountRefreshVersion;

    /// <summary>
    /// Win32 MessageBoxW import; CharSet.Unicode marshals the text and caption as UTF-16 strings,
    /// as the W entry point expects, and the int result is the code of the button that was pressed.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int MessageBoxW(IntPtr hWnd, string text, string caption, uint type);

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// With CallerMemberName, a setter that calls this with no argument raises the event for its
    /// own property name; the null-conditional invoke makes raising a no-op when nothing is
    /// subscribed.
    /// </summary>
    void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    /// <summary>
    /// Has no equality check, so every assignment notifies. ApplyLicenseState writes it before it
    /// raises CanExecuteChanged, so commands gated by CanOperate pick up the new value.
    /// </summary>
    public bool IsRestricted
    {
        get => _isRestricted;
        private set { _isRestricted = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// The equality guard suppresses redundant notifications. This setter is public because error
    /// paths such as RefreshLicenseFromServerAsync write a message here directly, replacing the
    /// text of the last applied state.
    /// </summary>
    public string LicenseStatusText
    {
        get => _licenseStatusText;
        set
        {
            if (_licenseStatusText == value) return;
            _licenseStatusText = value;
            OnPropertyChanged(nameof(LicenseStatusText));
        }
    }

    /// <summary>
    /// Filled from the same MachineId as LicenseMachineId, so the two always show the same value
    /// after ApplyLicenseState.
    /// </summary>
    public string CustomerId
    {
        get => _customerId;
        private set { _customerId = value; OnPropertyChanged(nameof(CustomerId)); }
    }

    public string LicenseMachineId
    {
        get => _licenseMachineId;
        private set { _licenseMachineId = value; OnPropertyChanged(nameof(LicenseMachineId)); }
    }

    public string LicenseLicensedTo
    {
        get => _licenseLicensedTo;
        private set { _licenseLicensedTo = value; OnPropertyChanged(nameof(LicenseLicensedTo)); }
    }

    public string LicenseExpiryText
    {
        get => _licenseExpiryText;
        private set { _licenseExpiryText = value; OnPropertyChanged(nameof(LicenseExpiryText)); }
    }

    public string LicenseDaysLeftText
    {
        get => _licenseDaysLeftText;
        private set { _licenseDaysLeftText = value; OnPropertyChanged(nameof(LicenseDaysLeftText)); }
    }

    public string LicenseSourceText
    {
        get => _licenseSourceText;
        private set { _licenseSourceText = value; OnPropertyChanged(nameof(LicenseSourceText)); }
    }

    public string LicenseTitleText
    {
        get => _licenseTitleText;
        private set { _licenseTitleText = value; OnPropertyChanged(nameof(LicenseTitleText)); }
    }

    public string LicenseBadgeText
    {
        get => _licenseBadgeText;
        private set { _licenseBadgeText = value; OnPropertyChanged(nameof(LicenseBadgeText)); }
    }

    public string LicenseStoredKeyText
    {
        get => _licenseStoredKeyText;
        private set { _licenseStoredKeyText = value; OnPropertyChanged(nameof(LicenseStoredKeyText)); }
    }

    public string LicenseLastCheckText
    {
        get => _licenseLastCheckText;
        private set { _licenseLastCheckText = value; OnPropertyChanged(nameof(LicenseLastCheckText)); }
    }

    public string LicenseActivatedAtText
    {
        get => _licenseActivatedAtText;
        private set { _licenseActivatedAtText = value; OnPropertyChanged(nameof(LicenseActivatedAtText)); }
    }

    /// <summary>
    /// Besides notifying, the setter re-queries both licence commands so their buttons follow the
    /// busy flag; the 'as RelayCommand' cast yields null, and so skips the raise, while a command
    /// is still unassigned or is another ICommand type.
    /// </summary>
    public bool LicenseBusy
    {
        get => _licenseBusy;
        private set
        {
            _licenseBusy = value;
            OnPropertyChanged(nameof(LicenseBusy));
            (RenewLicenseCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (RefreshLicenseCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Each real change re-queries RenewLicenseCommand so its enabled state follows the typed code;
    /// assigning the same text again does nothing.
    /// </summary>
    public string RenewCode
    {
        get => _renewCode;
        set
        {
            if (_renewCode == value) return;
            _renewCode = value;
            OnPropertyChanged(nameof(RenewCode));
            (RenewLicenseCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Get-only, so these can be assigned only while the object is being constructed.
    /// </summary>
    public ICommand RenewLicenseCommand { get; }
    public ICommand RefreshLicenseCommand { get; }

    /// <summary>
    /// Any one of the three flags is enough to block an operation: a running job, a restricted
    /// licence or a clone in progress.
    /// </summary>
    bool CanOperate() => !IsBusy && !IsRestricted && !IsCloneBusy;

    /// <summary>
    /// Reapplies the state already cached in _lic without contacting the server, so no busy flag is
    /// needed.
    /// </summary>
    void RefreshLicense() => ApplyLicenseState(_lic.State);

    /// <summary>
    /// Because this is async void, exceptions must be caught here, or they would surface on the UI
    /// synchronization context. ConfigureAwait(true) resumes on the captured context, so property
    /// setters raise PropertyChanged there. On failure the previously applied state stays on screen
    /// and only the status text changes, and the finally block clears LicenseBusy in both cases.
    /// </summary>
    async void RefreshLicenseFromServerAsync()
    {
        try
        {
            LicenseBusy = true;
            var state = await _lic.EvaluateLicenseAsync().ConfigureAwait(true);
            ApplyLicenseState(state);
        }
        catch (Exception ex)
        {
            LicenseStatusText = "Eroare verificare licență: " + ex.Message;
        }
        finally
        {
            LicenseBusy = false;
        }
    }

    /// <summary>
    /// A null state is ignored, leaving the previous display intact. The old IsRestricted value is
    /// captured before it is overwritten so that a move from restricted to active can be detected:
    /// for example, wasRestricted true and state.Active true starts an update check, while active
    /// to active does not.
    /// </summary>
    void ApplyLicenseState(LicenseState? state)
    {
        if (state is null) return;
        var wasRestricted = IsRestricted;
        IsRestricted = !state.Active;
        if (wasRestricted && state.Active)
            CheckForUpdatesOnStartupAsync(true);
        // A non-blank Reason from the state takes precedence over the generic active or inactive
        // wording.
        LicenseStatusText = string.IsNullOrWhiteSpace(state.Reason)
            ? (state.Active ? "Licență activă" : "Licență inactivă")
            : state.Reason;
        CustomerId = state.MachineId ?? "";
        LicenseMachineId = state.MachineId ?? "";
        LicenseLicensedTo = string.IsNullOrWhiteSpace(state.LicensedTo) ? "—" : state.LicensedTo;
        // Dates are formatted through LicensingService helpers, while DaysLeft below uses the
        // invariant culture, so it shows plain digits whatever the UI culture.
        LicenseExpiryText = LicensingService.FormatDate(state.ExpiryDate);
        LicenseDaysLeftText = state.DaysLeft.ToString(CultureInfo.InvariantCulture);
        LicenseSourceText = string.IsNullOrWhiteSpace(state.Source) ? "—" : state.Source;
        LicenseTitleText = ResolveLicenseTitle(state);
        LicenseBadgeText = ResolveLicenseBadge(state);
        // Stored key, last check and activation time come from the persisted licence record rather
        // than from the state object, so they reflect what LoadLicense returns at this moment.
        var info = _lic.LoadLicense();
        LicenseStoredKeyText = string.IsNullOrWhiteSpace(info.LicenseKey)
            ? "Nu există cod memorat"
            : MaskLicenseKey(info.LicenseKey);
        LicenseLastCheckText = LicensingService.FormatDateTime(info.LastCheck);
        LicenseActivatedAtText = LicensingService.FormatDateTime(info.ActivatedAt);
        // Runs after IsRestricted has been updated above, so every command predicate that goes
        // through CanOperate sees the new restriction.
        RaiseAllCanExecuteChanged();
        UpdateSettingsLicenseHint();
        ApplyServerModules(state.Modules);
    }

    /// <summary>
    /// The checks are ordered: inactive wins first, then the source, and only then trial status, so
    /// an active trial whose source is "server" gets the server title and never a trial title. For
    /// a trial from another source, DaysLeft 7 gives the near-expiry title and 8 gives the plain
    /// trial title.
    /// </summary>
    static string ResolveLicenseTitle(LicenseState state)
    {
        if (!state.Active) return "Licență inactivă";
        if (state.Source == "server") return "Licență activă (server)";
        if (state.Source == "local_fallback") return "Licență offline (cache)";
        if (state.IsTrial)
            return state.DaysLeft <= 7 ? "Trial aproape de expirare" : "Perioadă de probă";
        return "Licență activă";
    }

    /// <summary>
    /// Follows the same precedence as ResolveLicenseTitle, so title and badge always describe the
    /// same case; for example, an active trial with DaysLeft 3 and no special source shows the
    /// near-expiry title with the warning badge.
    /// </summary>
    static string ResolveLicenseBadge(LicenseState state)
    {
        if (!state.Active) return "Acces blocat";
        if (state.Source == "server") return "Validată online";
        if (state.Source == "local_fallback") return "Fallback local";
        if (state.IsTrial) return state.DaysLeft <= 7 ? "Atenție" : "Trial activ";
        return "Activă";
    }

    /// <summary>
    /// Keys of eight characters or fewer are returned as they are, and null becomes an empty
    /// string. Longer keys keep their first four and last four characters around an ellipsis: a
    /// 12-character key ABCD1234WXYZ is shown as ABCD…WXYZ.
    /// </summary>
    static string MaskLicenseKey(string? key)
    {
        if (string.IsNullOrEmpty(key) || key.Length <= 8) return key ?? "";
        return key[..4] + "…" + key[^4..];
    }

    /// <summary>
    /// The code is trimmed first, and a blank code only shows a warning without any server call. On
    /// success the input box is cleared and the returned state is applied. On failure the licence
    /// is evaluated again and the display is rebuilt from _lic.State; the awaited evaluation result
    /// is not used directly. LicenseBusy is reset in finally on every path that got past the blank
    /// check.
    /// </summary>
    async void RenewLicense()
    {
        var code = (RenewCode ?? "").Trim();
        if (string.IsNullOrWhiteSpace(code))
        {
            AppToastService.ShowWarning("Introduceți codul de licență.");
            return;
        }
        try
        {
            LicenseBusy = true;
            var result = await _lic.ActivateLicenseAsync(code).ConfigureAwait(true);
            if (result.ok && result.state != null)
            {
                RenewCode = "";
                ApplyLicenseState(result.state);
                AppToastService.ShowSuccess(result.message);
            }
            else
            {
                // A null message falls back to a generic failure text; on the success path above,
                // the message is passed on as returned.
                AppToastService.ShowWarning(result.message ?? "Activare eșuată.");
                await _lic.EvaluateLicenseAsync().ConfigureAwait(true);
                ApplyLicenseState(_lic.State);
            }
        }
        catch (Exception ex)
        {
            AppToastService.ShowWarning("Activare: " + ex.Message);
        }
        finally
        {
            LicenseBusy = false;
        }
    }

    /// <summary>
    /// Null becomes an empty string and the value is trimmed before the comparison, so "C:\Data "
    /// after "C:\Data" counts as no change and does not trigger a rescan; each real change rescans
    /// the company list.
    /// </summary>
    public string SagaRootPath
    {
        get => _sagaRootPath;
        set
        {
            var v = (value ?? "").Trim();
            if (_sagaRootPath == v) return;
            _sagaRootPath = v;
            OnPropertyChanged(nameof(SagaRootPath));
            RescanCompanies(true);
        }
    }

    /// <summary>
    /// Null is stored as an empty string, and each real change reapplies the company filter
    /// immediately.
    /// </summary>
    public string CompanySearchText
    {
        get => _companySearchText;
        set
        {
            var v = value ?? "";
            if (_companySearchText == v) return;
            _companySearchText = v;
            OnPropertyChanged(nameof(CompanySearchText));
            ApplyCompanyFilter();
        }
    }

    /// <summary>
    /// Private setter; the shown count text changes only from inside this class.
    /// </summary>
    public string CompanyFilterCountText
    {
        get => _companyFilterCountText;
        private set { _companyFilterCountText = value; OnPropertyChanged(nameof(CompanyFilterCountText)); }
    }

    /// <summary>
    /// No equality check: every assignment, even of the same company, restarts the module count
    /// refresh (as a discarded, unawaited task), the backup status, the bank account list and the
    /// home caption.
    /// </summary>
    public SagaCompany? SelectedCompany
    {
        get => _selectedCompany;
        set
        {
            _selectedCompany = value;
            OnPropertyChanged(nameof(SelectedCompany));
            _ = RefreshModuleCountsAsync();
            RefreshSelectedCompanyBackupStatus();
            RefreshBankAccounts5121();
            // With no selection the caption depends on the list: with companies loaded it says
            // none is selected, and with an empty list it shows the no-installation message
            // instead.
            HomeSelectedCompanyText = value is null
                ? Companies.Count > 0 ? "Nicio firmă selectată" : "Nicio instalare SAGA conectată"
                : "Selectată: " + value.Name;
        }
    }

    public string LogText
    {
        get => _logText;
        set { _logText = value; OnPropertyChanged(nameof(LogText)); }
    }

    /// <summary>
    /// Each assignment updates the interval text and starts an unawaited module count refresh;
    /// setting both ends of a range therefore starts two refreshes, and nothing here checks that
    /// DateFrom is not after DateTo.
    /// </summary>
    public DateTime DateFrom
    {
        get => _dateFrom;
        set
        {
            _dateFrom = value;
            OnPropertyChanged(nameof(DateFrom));
            UpdateDateIntervalText();
            _ = RefreshModuleCountsAsync();
        }
    }

    /// <summary>
    /// Mirrors DateFrom: it recomputes the interval text and fires another unawaited count refresh
    /// on each set.
    /// </summary>
    public DateTime DateTo
    {
        get => _dateTo;
        set
        {
            _dateTo = value;
            OnPropertyChanged(nameof(DateTo));
            UpdateDateIntervalText();
            _ = RefreshModuleCountsAsync();
        }
    }

    /// <summary>
    /// The equality guard avoids notifying when the recomputed text has not changed.
    /// </summary>
    public string DateIntervalText
    {
        get => _dateIntervalText;
        set
        {
            if (_dateIntervalText == value) return;
            _dateIntervalText = value;
            OnPropertyChanged(nameof(DateIntervalText));
        }
    }

    /// <summary>
    /// Collections are created once and exposed get-only, so bindings keep the same instance and
    /// contents must be changed in place.
    /// </summary>
    public ObservableCollection<OperationFrequencyRow> ReportTopOperations { get; } = new();
    public ObservableCollection<CompanyActivityRow> ReportCompanyActivity { get; } = new();

    /// <summary>
    /// Unlike DateFrom, changing the report range updates only the period caption; no report data
    /// is reloaded from this setter.
    /// </summary>
    public DateTime ReportFrom
    {
        get => _reportFrom;
        set
        {
            _reportFrom = value;
            OnPropertyChanged(nameof(ReportFrom));
            UpdateReportPeriodText();
        }
    }

    /// <summary>
    /// Same as ReportFrom: only the period caption is refreshed when the end date changes.
    /// </summary>
    public DateTime ReportTo
    {
        get => _reportTo;
        set
        {
            _reportTo = value;
            OnPropertyChanged(nameof(ReportTo));
            UpdateReportPeriodText();
        }
    }

    public string ReportPeriodText
    {
        get => _reportPeriodText;
        set { _reportPeriodText = value; OnPropertyChanged(nameof(ReportPeriodText)); }
    }

    public string ReportTotalOpsText
    {
        get => _reportTotalOpsText;
        set { _reportTotalOpsText = value; OnPropertyChanged(nameof(ReportTotalOpsText)); }
    }

    public string ReportFailedOpsText
    {
        get => _reportFailedOpsText;
        set { _reportFailedOpsText = value; OnPropertyChanged(nameof(ReportFailedOpsText)); }
    }

    public string ReportSuccessRateText
    {
        get => _reportSuccessRateText;
        set { _reportSuccessRateText = value; OnPropertyChanged(nameof(ReportSuccessRateText)); }
    }

    public string ReportScannedCountText
    {
        get => _reportScannedCountText;
        set { _reportScannedCountText = value; OnPropertyChanged(nameof(ReportScannedCountText)); }
    }

    public string ReportActiveCompaniesText
    {
        get => _reportActiveCompaniesText;
        set { _reportActiveCompaniesText = value; OnPropertyChanged(nameof(ReportActiveCompaniesText)); }
    }

    public string ReportMostActiveCompanyText
    {
        get => _reportMostActiveCompanyText;
        set { _reportMostActiveCompanyText = value; OnPropertyChanged(nameof(ReportMostActiveCompanyText)); }
    }

    public string ReportMostActiveModuleText
    {
        get => _reportMostActiveModuleText;
        set { _reportMostActiveModuleText = value; OnPropertyChanged(nameof(ReportMostActiveModuleText)); }
    }

    public string ReportLastOperationText
    {
        get => _reportLastOperationText;
        set { _reportLastOperationText = value; OnPropertyChanged(nameof(ReportLastOperationText)); }
    }

    public string ReportScannedCompaniesText
    {
        get => _reportScannedCompaniesText;
        set { _reportScannedCompaniesText = value; OnPropertyChanged(nameof(ReportScannedCompaniesText)); }
    }

    /// <summary>
    /// Ranked lists for the home dashboard; each has a separate Home…Empty flag below that is not
    /// derived from the collection.
    /// </summary>
    public ObservableCollection<HomeRankedItem> HomeTopCompanies { get; } = new();
    public ObservableCollection<HomeRankedItem> HomeTopModules { get; } = new();
    public ObservableCollection<HomeRankedItem> HomeTopCuis { get; } = new();

    public string HomeConnectedCompaniesText
    {
        get => _homeConnectedCompaniesText;
        set { _homeConnectedCompaniesText = value; OnPropertyChanged(nameof(HomeConnectedCompaniesText)); }
    }

    public string HomeSelectedCompanyText
    {
        get => _homeSelectedCompanyText;
        set { _homeSelectedCompanyText = value; OnPropertyChanged(nameof(HomeSelectedCompanyText)); }
    }

    public string HomeExportCountText
    {
        get => _homeExportCountText;
        set { _homeExportCountText = value; OnPropertyChanged(nameof(HomeExportCountText)); }
    }

    public string HomeImportCountText
    {
        get => _homeImportCountText;
        set { _homeImportCountText = value; OnPropertyChanged(nameof(HomeImportCountText)); }
    }

    public string HomeSuccessRateText
    {
        get => _homeSuccessRateText;
        set { _homeSuccessRateText = value; OnPropertyChanged(nameof(HomeSuccessRateText)); }
    }

    public string HomeFailedOpsText
    {
        get => _homeFailedOpsText;
        set { _homeFailedOpsText = value; OnPropertyChanged(nameof(HomeFailedOpsText)); }
    }

    public string HomeCuiLookupCountText
    {
        get => _homeCuiLookupCountText;
        set { _homeCuiLookupCountText = value; OnPropertyChanged(nameof(HomeCuiLookupCountText)); }
    }

    public string HomeLastActivityText
    {
        get => _homeLastActivityText;
        set { _homeLastActivityText = value; OnPropertyChanged(nameof(HomeLastActivityText)); }
    }

    public string HomeTransferSummaryText
    {
        get => _homeTransferSummaryText;
        set { _homeTransferSummaryText = value; OnPropertyChanged(nameof(HomeTransferSummaryText)); }
    }

    public string HomeMostActiveModuleText
    {
        get => _homeMostActiveModuleText;
        set { _homeMostActiveModuleText = value; OnPropertyChanged(nameof(HomeMostActiveModuleText)); }
    }

    /// <summary>
    /// A plain stored flag rather than a check of HomeTopCompanies.Count, so whatever fills the
    /// list must also set this flag, or the empty-state view will be out of step.
    /// </summary>
    public bool HomeTopCompaniesEmpty
    {
        get => _homeTopCompaniesEmpty;
        set { _homeTopCompaniesEmpty = value; OnPropertyChanged(nameof(HomeTopCompaniesEmpty)); }
    }

    public bool HomeTopModulesEmpty
    {
        get => _homeTopModulesEmpty;
        set { _homeTopModulesEmpty = value; OnPropertyChanged(nameof(HomeTopModulesEmpty)); }
    }

    public bool HomeTopCuisEmpty
    {
        get => _homeTopCuisEmpty;
        set { _homeTopCuisEmpty = value; OnPropertyChanged(nameof(HomeTopCuisEmpty)); }
    }

    /// <summary>
    /// Home backup lists; like the ranked lists, their empty flags are stored separately and must
    /// be set by whatever fills them.
    /// </summary>
    public ObservableCollection<HomeRankedItem> HomeMissingBackups { get; } = new();
    public ObservableCollection<HomeRankedItem> HomeRecentBackups { get; } = new();

    public string HomeBackupWithCountText
    {
        get => _homeBackupWithCountText;
        set { _homeBackupWithCountText = value; OnPropertyChanged(nameof(HomeBackupWithCountText)); }
    }

    public string HomeBackupWithoutCountText
    {
        get => _homeBackupWithoutCountText;
        set { _homeBackupWithoutCountText = value; OnPropertyChanged(nameof(HomeBackupWithoutCountText)); }
    }

    public string HomeBackupCoverageText
    {
        get => _homeBackupCoverageText;
        set { _homeBackupCoverageText = value; OnPropertyChanged(nameof(HomeBackupCoverageText)); }
    }

    public string HomeLastBackupText
    {
        get => _homeLastBackupText;
        set { _homeLastBackupText = value; OnPropertyChanged(nameof(HomeLastBackupText)); }
    }

    public string HomeBackupSummaryText
    {
        get => _homeBackupSummaryText;
        set { _homeBackupSummaryText = value; OnPropertyChanged(nameof(HomeBackupSummaryText)); }
    }

    /// <summary>
    /// Stored flag for the empty missing-backups view, kept beside HomeMissingBackups rather than
    /// computed from it.
    /// </summary>
    public bool HomeMissingBackupsEmpty
    {
        get => _homeMissingBackupsEmpty;
        set { _homeMissingBackupsEmpty = value; OnPropertyChanged(nameof(HomeMissingBackupsEmpty)); }
    }

    public bool HomeRecentBackupsEmpty
    {
        get => _homeRecentBackupsEmpty;
        set { _homeRecentBackupsEmpty = value; OnPropertyChanged(nameof(HomeRecentBackupsEmpty)); }
    }

    /// <summary>
    /// Plain flag with no guard; the home view reads it to show a backup warning, and it is set
    /// only by whoever computes the backup summary.
    /// </summary>
    public bool HomeBackupAlert
    {
        get => _homeBackupAlert;
        set { _homeBackupAlert = value; OnPropertyChanged(nameof(HomeBackupAlert)); }
    }

    /// <summary>Notifică MainWindow când alertele sau filtrul portofoliului se schimbă (pentru badge nav).</summary>
    public event EventHandler? PortfolioAlertsChanged;

    /// <summary>Toate alertele scanate (pentru badge și filtrare).</summary>
    public ObservableCollection<PortfolioAlert> PortfolioAlerts { get; } = new();

    /// <summary>Rânduri afișate în tabel — subset al <see cref="PortfolioAlerts"/> după filtrul selectat.</summary>
    public ObservableCollection<PortfolioAlert> FilteredPortfolioAlerts { get; } = new();

    /// <summary>
    /// Count texts are stored as ready-made strings, so the portfolio view shows whatever was last
    /// formatted into them.
    /// </summary>
    public string PortfolioTotalCountText
    {
        get => _portfolioTotalCountText;
        set { _portfolioTotalCountText = value; OnPropertyChanged(nameof(PortfolioTotalCountText)); }
    }

    public string PortfolioAnafCountText
    {
        get => _portfolioAnafCountText;
        set { _portfolioAnafCountText = value; OnPropertyChanged(nameof(PortfolioAnafCountText)); }
    }

    public string PortfolioEFacturaCountText
    {
        get => _portfolioEFacturaCountText;
        set { _portfolioEFacturaCountText = value; OnPropertyChanged(nameof(PortfolioEFacturaCountText)); }
    }

    public string PortfolioBackupCountText
    {
        get => _portfolioBackupCountText;
        set { _portfolioBackupCountText = value; OnPropertyChanged(nameof(PortfolioBackupCountText)); }
    }

    public string PortfolioSummaryText
    {
        get => _portfolioSummaryText;
        set { _portfolioSummaryText = value; OnPropertyChanged(nameof(PortfolioSummaryText)); }
    }

    /// <summary>
    /// Stored independently of PortfolioAlerts and PortfolioAlertsEmpty; the code that rebuilds the
    /// alerts has to keep all three consistent.
    /// </summary>
    public bool PortfolioHasAlerts
    {
        get => _portfolioHasAlerts;
        set { _portfolioHasAlerts = value; OnPropertyChanged(nameof(PortfolioHasAlerts)); }
    }

    public bool PortfolioAlertsEmpty
    {
        get => _portfolioAlertsEmpty;
        set { _portfolioAlertsEmpty = value; OnPropertyChanged(nameof(PortfolioAlertsEmpty)); }
    }

    /// <summary>Număr alerte pentru badge (nav «Portofoliu»).</summary>
    public int PortfolioAlertCount => PortfolioAlerts?.Count ?? 0;

    /// <summary>
    /// No equality check, so reselecting the same filter still rebuilds FilteredPortfolioAlerts
    /// from PortfolioAlerts.
    /// </summary>
    public int PortfolioFilterIndex
    {
        get => _portfolioFilterIndex;
        set { _portfolioFilterIndex = value; OnPropertyChanged(); ApplyPortfolioFilter(); }
    }

    /// <summary>
    /// Clone targets and the preview rows of the last computed preview.
    /// </summary>
    public ObservableCollection<CloneTargetItem> CloneTargets { get; } = new();
    public ObservableCollection<ClonePreviewRow> ClonePreviewRows { get; } = new();

    /// <summary>
    /// Changing the source marks it among the targets, drops any preview built for the old source,
    /// and re-queries the preview and run commands so their enabled state follows the new
    /// selection.
    /// </summary>
    public SagaCompany? SelectedCloneSource
    {
        get => _selectedCloneSource;
        set
        {
            _selectedCloneSource = value;
            OnPropertyChanged(nameof(SelectedCloneSource));
            MarkCloneSourceOnTargets();
            InvalidateClonePreview();
            (PreviewCloneCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (RunCloneCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Each clone option setter invalidates the preview, so a preview computed with other options
    /// can't be carried into a run.
    /// </summary>
    public bool CloneArticole
    {
        get => _cloneArticole;
        set { _cloneArticole = value; OnPropertyChanged(); InvalidateClonePreview(); }
    }

    public bool CloneClienti
    {
        get => _cloneClienti;
        set { _cloneClienti = value; OnPropertyChanged(); InvalidateClonePreview(); }
    }

    public bool CloneFurnizori
    {
        get => _cloneFurnizori;
        set { _cloneFurnizori = value; OnPropertyChanged(); InvalidateClonePreview(); }
    }

    public bool CloneConturi
    {
        get => _cloneConturi;
        set { _cloneConturi = value; OnPropertyChanged(); InvalidateClonePreview(); }
    }

    /// <summary>
    /// Also part of the preview inputs, so toggling it discards the current preview like the other
    /// options do.
    /// </summary>
    public bool ClonePreserveArticolStock
    {
        get => _clonePreserveArticolStock;
        set { _clonePreserveArticolStock = value; OnPropertyChanged(); InvalidateClonePreview(); }
    }

    /// <summary>
    /// Raises CanExecuteChanged on all commands because CanOperate reads this flag, so every gated
    /// command must be re-evaluated when a clone starts or ends.
    /// </summary>
    public bool IsCloneBusy
    {
        get => _isCloneBusy;
        set { _isCloneBusy = value; OnPropertyChanged(); RaiseAllCanExecuteChanged(); }
    }

    /// <summary>
    /// Text log of the clone run, bound for display; every assignment notifies.
    /// </summary>
    public string CloneLogText
    {
        get => _cloneLogText;
        set { _cloneLogText = value; OnPropertyChanged(); }
    }

    public string CloneSummaryText
    {
        get => _cloneSummaryText;
        set { _cloneSummaryText = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Filled for the selected company; the SelectedCompany setter reloads it through
    /// RefreshBankAccounts5121.
    /// </summary>
    public ObservableCollection<BankAccountItem> BankAccounts5121 { get; } = new();
    /// <summary>
    /// Parsed statement lines and the same lines grouped by day, for the bank-statement view.
    /// </summary>
    public ObservableCollection<BankStatementLine> BankStatementLines { get; } = new();
    public ObservableCollection<BankStatementDayGroup> BankStatementDayGroups { get; } = new();

    /// <summary>Solicită parola PDF — <c>Task&lt;(ok, pwd)&gt;</c> (dialog anulat = ok false).</summary>
    public Func<Task<(bool ok, string pwd)>>? AskBankStatementPasswordAsync { get; set; }

    /// <summary>
    /// Setting an account remaps the already parsed statement onto it, then re-queries the pick and
    /// import commands whose enabled state depends on having an account.
    /// </summary>
    public BankAccountItem? SelectedBankAccount
    {
        get => _selectedBankAccount;
        set
        {
            _selectedBankAccount = value;
            OnPropertyChanged(nameof(SelectedBankAccount));
            RemapBankStatementFromSelection();
            (PickBankStatementCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (ImportBankStatementCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Statement header fields shown after parsing; each setter only stores and notifies.
    /// </summary>
    public string BankStatementBankName
    {
        get => _bankStatementBankName;
        set { _bankStatementBankName = value; OnPropertyChanged(nameof(BankStatementBankName)); }
    }

    public string BankStatementIban
    {
        get => _bankStatementIban;
        set { _bankStatementIban = value; OnPropertyChanged(nameof(BankStatementIban)); }
    }

    public string BankStatementOwnerText
    {
        get => _bankStatementOwnerText;
        set { _bankStatementOwnerText = value; OnPropertyChanged(nameof(BankStatementOwnerText)); }
    }

    public string BankStatementPeriodText
    {
        get => _bankStatementPeriodText;
        set { _bankStatementPeriodText = value; OnPropertyChanged(nameof(BankStatementPeriodText)); }
    }

    public string BankStatementCurrencyText
    {
        get => _bankStatementCurrencyText;
        set { _bankStatementCurrencyText = value; OnPropertyChanged(nameof(BankStatementCurrencyText)); }
    }

    /// <summary>
    /// Toggling this re-queries the bank-statement export commands, whose enabled state can depend
    /// on whether export is forced.
    /// </summary>
    public bool ForceBankStatementExport
    {
        get => _forceBankStatementExport;
        set
        {
            _forceBankStatementExport = value;
            OnPropertyChanged(nameof(ForceBankStatementExport));
            RaiseBankStatementExportCommands();
        }
    }

    /// <summary>
    /// Set when the parsed statement includes credit-line statements; BankCreditLineInfoText holds
    /// the matching explanation.
    /// </summary>
    public bool HasBankCreditLineStatements
    {
        get => _hasBankCreditLineStatements;
        set { _hasBankCreditLineStatements = value; OnPropertyChanged(nameof(HasBankCreditLineStatements)); }
    }

    public string BankCreditLineInfoText
    {
        get => _bankCreditLineInfoText;
        set { _bankCreditLineInfoText = value; OnPropertyChanged(nameof(BankCreditLineInfoText)); }
    }

    /// <summary>Data MISCARI afișată lângă firmă (<c>dd.MM.yyyy</c>).</summary>
    public string BankStatementDateText
    {
        get => _bankStatementDateText;
        set { _bankStatementDateText = value; OnPropertyChanged(nameof(BankStatementDateText)); }
    }

    /// <summary>Nr. ataș MISCARI afișat lângă firmă.</summary>
    public string BankStatementNumberText
    {
        get => _bankStatementNumberText;
        set { _bankStatementNumberText = value; OnPropertyChanged(nameof(BankStatementNumberText)); }
    }

    public string BankStatementExtrasAccountText
    {
        get => _bankStatementExtrasAccountText;
        set { _bankStatementExtrasAccountText = value; OnPropertyChanged(nameof(BankStatementExtrasAccountText)); }
    }

    /// <summary>
    /// Opening balance, closing balance read from the PDF and the computed closing balance are kept
    /// as separate texts so the view can show them side by side.
    /// </summary>
    public string BankStatementOpeningText
    {
        get => _bankStatementOpeningText;
        set { _bankStatementOpeningText = value; OnPropertyChanged(nameof(BankStatementOpeningText)); }
    }

    public string BankStatementClosingPdfText
    {
        get => _bankStatementClosingPdfText;
        set { _bankStatementClosingPdfText = value; OnPropertyChanged(nameof(BankStatementClosingPdfText)); }
    }

    /// <summary>
    /// Computed closing balance text, shown next to BankStatementClosingPdfText.
    /// </summary>
    public string BankStatementClosingCalcText
    {
        get => _bankStatementClosingCalcText;
        set { _bankStatementClosingCalcText = value; OnPropertyChanged(nameof(BankStatementClosingCalcText)); }
    }

}
