/*
 * Holds the bindable state of the main window: fiscal-code lookup results, busy and progress
 * indicators, per-register record counts, operation card lists, backup and SFTP settings, update
 * status and about texts, plus the commands the view binds to. Each hand-written setter stores
 * into a backing field and raises PropertyChanged through OnPropertyChanged, so bound controls
 * refresh; the count and update-availability setters skip this when the value is unchanged. Some
 * setters coerce input: null text becomes empty, progress is clamped to 0–100 and an invalid port
 * falls back to 22. Setters that affect command availability, such as the busy flags, the selected
 * backup row and the update state, also raise CanExecuteChanged so buttons enable or disable.
 * Count setters push their text to the matching operation card by a string key, and the update
 * section raises UpdateAvailableChanged so a menu badge can follow it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using RENRENOR.Infrastructure;
using RENRENOR.Infrastructure.Backup;
using RENRENOR.Infrastructure.Chat;

namespace RENRENOR;

/// <summary>
/// ViewModel-ul ferestrei principale.
/// </summary>
public sealed partial class MainViewModel : INotifyPropertyChanged
{
#region Pagina CUI (ANAF)

    /// <summary>Cod postal (poștă) al firmei din ANAF.</summary>
    public string CuiInfoCodPostal
    {
        // The fiscal-code properties raise PropertyChanged on every assignment, even when the
        // value is the same. Nothing here links a display text to its matching bool, so whoever
        // fills the page sets both.
        get => _cuiInfoCodPostal;
        set { _cuiInfoCodPostal = value; OnPropertyChanged(); }
    }

    /// <summary>IBAN-ul companiei din ANAF.</summary>
    public string CuiInfoIban
    {
        get => _cuiInfoIban;
        set { _cuiInfoIban = value; OnPropertyChanged(); }
    }

    /// <summary>Text „Plătitor TVA: DA/NU" pentru afișarea în pagina CUI.</summary>
    public string CuiInfoPlatitorTvaText
    {
        get => _cuiInfoPlatitorTvaText;
        set { _cuiInfoPlatitorTvaText = value; OnPropertyChanged(); }
    }

    /// <summary>Bool pentru binding IsChecked — reflectă starea plătitor TVA.</summary>
    public bool CuiInfoPlatitorTvaBool
    {
        get => _cuiInfoPlatitorTvaBool;
        set { _cuiInfoPlatitorTvaBool = value; OnPropertyChanged(); }
    }

    /// <summary>Detaliu TVA pentru afișare.</summary>
    public string CuiInfoPlatitorTvaDetaliu
    {
        get => _cuiInfoPlatitorTvaDetaliu;
        set { _cuiInfoPlatitorTvaDetaliu = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// The detail text for VAT on collection, shown next to CuiInfoTvaIncasareText and
    /// CuiInfoTvaIncasareBool.
    /// </summary>
    public string CuiInfoTvaIncasareDetaliu
    {
        get => _cuiInfoTvaIncasareDetaliu;
        set { _cuiInfoTvaIncasareDetaliu = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// The detail text for split VAT, shown next to CuiInfoSplitTvaText and CuiInfoSplitTvaBool.
    /// </summary>
    public string CuiInfoSplitTvaDetaliu
    {
        get => _cuiInfoSplitTvaDetaliu;
        set { _cuiInfoSplitTvaDetaliu = value; OnPropertyChanged(); }
    }

    /// <summary>Text „TVA la incasare: DA/NU" pentru afișarea în pagina CUI.</summary>
    public string CuiInfoTvaIncasareText
    {
        get => _cuiInfoTvaIncasareText;
        set { _cuiInfoTvaIncasareText = value; OnPropertyChanged(); }
    }

    /// <summary>Bool pentru binding IsChecked — reflectă starea TVA la încasare.</summary>
    public bool CuiInfoTvaIncasareBool
    {
        get => _cuiInfoTvaIncasareBool;
        set { _cuiInfoTvaIncasareBool = value; OnPropertyChanged(); }
    }

    /// <summary>Text „Split TVA: DA/NU" pentru afișarea în pagina CUI.</summary>
    public string CuiInfoSplitTvaText
    {
        get => _cuiInfoSplitTvaText;
        set { _cuiInfoSplitTvaText = value; OnPropertyChanged(); }
    }

    /// <summary>Bool pentru binding IsChecked — reflectă starea split TVA.</summary>
    public bool CuiInfoSplitTvaBool
    {
        get => _cuiInfoSplitTvaBool;
        set { _cuiInfoSplitTvaBool = value; OnPropertyChanged(); }
    }

    /// <summary>Text „Status: Activ/Inactiv" pentru afișarea în pagina CUI.</summary>
    public string CuiInfoInactivText
    {
        get => _cuiInfoInactivText;
        set { _cuiInfoInactivText = value; OnPropertyChanged(); }
    }

    /// <summary>Bool pentru binding IsChecked — reflectă starea activ/inactiv.</summary>
    public bool CuiInfoInactivBool
    {
        get => _cuiInfoInactivBool;
        set { _cuiInfoInactivBool = value; OnPropertyChanged(); }
    }

    /// <summary>Detalii inactivare (datele) pentru afișare.</summary>
    public string CuiInfoInactivDetaliu
    {
        get => _cuiInfoInactivDetaliu;
        set { _cuiInfoInactivDetaliu = value; OnPropertyChanged(); }
    }

    /// <summary>Text „e-Factura: Da/Nu" pentru afișarea în pagina CUI.</summary>
    public string CuiInfoEFacturaText
    {
        get => _cuiInfoEFacturaText;
        set { _cuiInfoEFacturaText = value; OnPropertyChanged(); }
    }

    /// <summary>Bool pentru binding IsChecked — reflectă starea e-Factura.</summary>
    public bool CuiInfoEFacturaBool
    {
        get => _cuiInfoEFacturaBool;
        set { _cuiInfoEFacturaBool = value; OnPropertyChanged(); }
    }

    /// <summary>Data la care ANAF a fost interogat.</summary>
    public string CuiInfoDataInterogare
    {
        get => _cuiInfoDataInterogare;
        set { _cuiInfoDataInterogare = value; OnPropertyChanged(); }
    }

    /// <summary>Bilanțuri ANAF pe ani.</summary>
    public ObservableCollection<Infrastructure.Fiscal.BilantYearItem> CuiInfoBilantAni { get; }

    #endregion

    /// <summary>
    /// Turning this flag on or off calls RaiseAllCanExecuteChanged, so every bound command can
    /// re-query whether it may run while an operation is in progress.
    /// </summary>
    public bool IsBusy
    {
        get => _isBusy;
        set { _isBusy = value; OnPropertyChanged(); RaiseAllCanExecuteChanged(); }
    }

    /// <summary>
    /// StatusText, OperationText and VersionText are plain notifying text holders; their setters
    /// neither check nor coerce the value.
    /// </summary>
    public string StatusText
    {
        get => _statusText;
        set { _statusText = value; OnPropertyChanged(); }
    }

    public string OperationText
    {
        get => _operationText;
        set { _operationText = value; OnPropertyChanged(); }
    }

    public string VersionText
    {
        get => _versionText;
        set { _versionText = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Out-of-range values are clamped before they are stored, and ProgressText is then rebuilt
    /// from the stored value. For example, 150 stores 100 and shows "100%", and -5 stores 0 and
    /// shows "0%".
    /// </summary>
    public int ProgressValue
    {
        get => _progressValue;
        set
        {
            // Clamping is done on a local copy, so ProgressText always matches the stored
            // percentage rather than the raw input.
            int clamped = value;
            if (clamped < 0)
                clamped = 0;
            if (clamped > 100)
                clamped = 100;
            _progressValue = clamped;
            OnPropertyChanged();
            ProgressText = _progressValue + "%";
        }
    }

    /// <summary>
    /// Written only by the ProgressValue setter, which keeps the percent text in step with the
    /// progress value.
    /// </summary>
    public string ProgressText
    {
        get => _progressText;
        private set
        {
            _progressText = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// If the new text equals the current one, the setter returns early, so neither PropertyChanged
    /// nor the card update fires. Otherwise the text is also passed to UpdateOperationCardCount
    /// under the key "Intrari".
    /// </summary>
    public string IntrariCountText
    {
        get => _intrariCountText;
        private set
        {
            if (_intrariCountText == value) return;
            _intrariCountText = value;
            OnPropertyChanged();
            // The string key must match the key the operation card was registered under; a
            // mismatched key leaves the card's count unchanged by this call.
            UpdateOperationCardCount("Intrari", value);
        }
    }

    /// <summary>
    /// The same pattern applies to each count property below: an equality guard, a notification,
    /// then a card update keyed by a fixed string.
    /// </summary>
    public string IesiriCountText
    {
        get => _iesiriCountText;
        private set
        {
            if (_iesiriCountText == value) return;
            _iesiriCountText = value;
            OnPropertyChanged();
            UpdateOperationCardCount("Iesiri", value);
        }
    }

    public string JurnalBancaCountText
    {
        get => _jurnalBancaCountText;
        private set
        {
            if (_jurnalBancaCountText == value) return;
            _jurnalBancaCountText = value;
            OnPropertyChanged();
            UpdateOperationCardCount("JurnalBanca", value);
        }
    }

    public string RegistruCasaCountText
    {
        get => _registruCasaCountText;
        private set
        {
            if (_registruCasaCountText == value) return;
            _registruCasaCountText = value;
            OnPropertyChanged();
            UpdateOperationCardCount("RegistruCasa", value);
        }
    }

    public string IntrariValutaCountText
    {
        get => _intrariValutaCountText;
        private set
        {
            if (_intrariValutaCountText == value) return;
            _intrariValutaCountText = value;
            OnPropertyChanged();
            UpdateOperationCardCount("IntrariValuta", value);
        }
    }

    public string IesiriValutaCountText
    {
        get => _iesiriValutaCountText;
        private set
        {
            if (_iesiriValutaCountText == value) return;
            _iesiriValutaCountText = value;
            OnPropertyChanged();
            UpdateOperationCardCount("IesiriValuta", value);
        }
    }

    public string ProductieCountText
    {
        get => _productieCountText;
        private set
        {
            if (_productieCountText == value) return;
            _productieCountText = value;
            OnPropertyChanged();
            // The card key here is "ProductieBonuri", not the property name, so any rename must
            // keep this literal in step with the card's key.
            UpdateOperationCardCount("ProductieBonuri", value);
        }
    }

    public string ProductiePfCountText
    {
        get => _productiePfCountText;
        private set
        {
            if (_productiePfCountText == value) return;
            _productiePfCountText = value;
            OnPropertyChanged();
            // This property also feeds a card whose key differs from its name: "ProductiePredari".
            UpdateOperationCardCount("ProductiePredari", value);
        }
    }

    public string FurnizoriCountText
    {
        get => _furnizoriCountText;
        private set
        {
            if (_furnizoriCountText == value) return;
            _furnizoriCountText = value;
            OnPropertyChanged();
            UpdateOperationCardCount("Furnizori", value);
        }
    }

    public string ClientiCountText
    {
        get => _clientiCountText;
        private set
        {
            if (_clientiCountText == value) return;
            _clientiCountText = value;
            OnPropertyChanged();
            UpdateOperationCardCount("Clienti", value);
        }
    }

    public string ArticoleCountText
    {
        get => _articoleCountText;
        private set
        {
            if (_articoleCountText == value) return;
            _articoleCountText = value;
            OnPropertyChanged();
            UpdateOperationCardCount("Articole", value);
        }
    }

    /// <summary>
    /// These are the card collections for the export and import pages; the count setters above
    /// update entries in them by key rather than replacing the collections.
    /// </summary>
    public ObservableCollection<OperationCardItem> ExportOperations { get; }

    public ObservableCollection<OperationCardItem> ImportOperations { get; }

    /// <summary>
    /// These are get-only auto-properties, so they can be assigned only in a constructor or
    /// initializer; the view binds to them directly.
    /// </summary>
    public ICommand RescanCompaniesCommand { get; }
    public ICommand ExportIesiriCommand { get; }
    public ICommand ExportIntrariCommand { get; }
    public ICommand ImportIesiriCommand { get; }
    public ICommand ImportIntrariCommand { get; }
    public ICommand ExportJurnalBancaCommand { get; }
    public ICommand ImportJurnalBancaCommand { get; }
    public ICommand ExportRegistruCasaCommand { get; }
    public ICommand ImportRegistruCasaCommand { get; }
    public ICommand ExportIntrariValutaCommand { get; }
    public ICommand ImportIntrariValutaCommand { get; }
    public ICommand ExportIesiriValutaCommand { get; }
    public ICommand ImportIesiriValutaCommand { get; }
    public ICommand ExportProductieCommand { get; }
    public ICommand ImportProductieCommand { get; }
    public ICommand ExportProductieProduseFiniteCommand { get; }
    public ICommand ImportProductieProduseFiniteCommand { get; }
    public ICommand ExportFurnizoriCommand { get; }
    public ICommand ImportFurnizoriCommand { get; }
    public ICommand ExportClientiCommand { get; }
    public ICommand ImportClientiCommand { get; }
    public ICommand ExportArticoleCommand { get; }
    public ICommand ImportArticoleCommand { get; }
    public ICommand CopyCustomerIdCommand { get; }
    public ICommand GenerateReportCommand { get; }
    public ICommand CheckCuiCommand { get; }
    public ICommand SaveSettingsCommand { get; }
    public ICommand BrowseSagaRootCommand { get; }
    public ICommand TestVpsConnectionCommand { get; }

    /// <summary>ViewModel pentru chat-ul integrat.</summary>
    public ChatViewModel Chat { get; private set; } = null!;

    /// <summary>
    /// The commands below cover backups, bank statements, payment orders and cloning; like the
    /// commands above, they are get-only.
    /// </summary>
    public ICommand RefreshBackupStatusCommand { get; }

    public ICommand CreateBackupCommand { get; }

    public ICommand CreateBackupForSelectedRowCommand { get; }

    public ICommand CreateBackupCheckedCommand { get; }

    public ICommand CreateBackupAllCommand { get; }

    public ICommand SelectAllBackupCompaniesCommand { get; }

    public ICommand ClearBackupSelectionCommand { get; }

    public ICommand TestSelectedBackupCommand { get; }

    public ICommand TestCheckedBackupsCommand { get; }

    public ICommand RestoreSelectedToSafeFolderCommand { get; }

    public ICommand RestoreSelectedOverLiveCommand { get; }

    public ICommand RefreshPortfolioCommand { get; }

    public ICommand PickBankStatementCommand { get; }

    public ICommand ImportBankStatementCommand { get; }

    public ICommand ExportBankStatementMt940Command { get; }

    public ICommand ExportBankCreditLineMt940Command { get; }

    public ICommand ExportBankStatementJsonCommand { get; }

    public ICommand SelectAllBankStatementCommand { get; }

    public ICommand ClearBankStatementSelectionCommand { get; }

    public ICommand NewPaymentOrderCommand { get; }

    public ICommand SavePaymentOrderCommand { get; }

    public ICommand DeletePaymentOrderCommand { get; }

    public ICommand ExportPaymentOrderPdfCommand { get; }
    public ICommand PrintPaymentOrderCommand { get; }

    public ICommand SendPaymentOrderEmailCommand { get; }
    public ICommand TestMailServerCommand { get; }

    public ICommand ComputePaymentOrderTreasuryIbanCommand { get; }

    public ICommand SavePaymentOrderCompanyCommand { get; }

    public ICommand LookupPaymentOrderCompanyAnafCommand { get; }

    public ICommand ChangePaymentOrderCompanyCommand { get; }

    public ICommand SetPaymentOrderTypeOpCommand { get; }

    public ICommand SetPaymentOrderTypeFvCommand { get; }

    public ICommand TogglePaymentOrderTransferNormalCommand { get; }

    public ICommand TogglePaymentOrderTransferUrgentCommand { get; }

    public ICommand PreviewCloneCommand { get; }

    public ICommand RunCloneCommand { get; }

    public ICommand SelectAllCloneTargetsCommand { get; }

    public ICommand ClearCloneTargetsCommand { get; }

    /// <summary>
    /// The chosen row in the backup grid. Changing it re-evaluates the five commands that act on a
    /// selected row.
    /// </summary>
    public CompanyBackupInfo? SelectedBackupRow
    {
        get => _selectedBackupRow;
        set
        {
            // Each `as RelayCommand` cast yields null for any other ICommand type, and then the
            // `?.` call does nothing, so only RelayCommand instances are refreshed.
            _selectedBackupRow = value;
            OnPropertyChanged();
            (CreateBackupForSelectedRowCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (CreateBackupCheckedCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (TestSelectedBackupCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (RestoreSelectedToSafeFolderCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (RestoreSelectedOverLiveCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Combo-box indexes for the backup destination and schedule are stored as given; no range
    /// check is made here.
    /// </summary>
    public int BackupDestinationIndex
    {
        get => _backupDestinationIndex;
        set
        {
            _backupDestinationIndex = value;
            OnPropertyChanged();
        }
    }

    public int BackupScheduleIntervalIndex
    {
        get => _backupScheduleIntervalIndex;
        set
        {
            _backupScheduleIntervalIndex = value;
            OnPropertyChanged();
        }
    }

    public bool BackupScheduleEnabled
    {
        get => _backupScheduleEnabled;
        set
        {
            _backupScheduleEnabled = value;
            OnPropertyChanged();
        }
    }

    public int BackupScheduleScopeIndex
    {
        get => _backupScheduleScopeIndex;
        set
        {
            _backupScheduleScopeIndex = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// BackupScheduleStatusText holds display text about the backup schedule; its setter does no
    /// coercion.
    /// </summary>
    public string BackupScheduleStatusText
    {
        get => _backupScheduleStatusText;
        set
        {
            _backupScheduleStatusText = value;
            OnPropertyChanged();
        }
    }

    // --- Setări VPS (SFTP) ---

    public string SettingsVpsHost
    {
        get => _settingsVpsHost;
        // A null value from the binding is stored as an empty string, so later code reading the
        // VPS settings never sees null here.
        set { _settingsVpsHost = value ?? ""; OnPropertyChanged(); }
    }

    public int SettingsVpsPort
    {
        get => _settingsVpsPort;
        // A zero or negative port is replaced with 22, the standard SSH/SFTP port. For example,
        // setting -1 or 0 stores 22, while setting 2222 stores 2222.
        set { _settingsVpsPort = value > 0 ? value : 22; OnPropertyChanged(); }
    }

    public string SettingsVpsUsername
    {
        get => _settingsVpsUsername;
        set { _settingsVpsUsername = value ?? ""; OnPropertyChanged(); }
    }

    public string SettingsVpsPassword
    {
        get => _settingsVpsPassword;
        // The password is kept as plain text in this field and, like the other VPS strings, null
        // is turned into an empty string.
        set { _settingsVpsPassword = value ?? ""; OnPropertyChanged(); }
    }

    public string SettingsVpsPrivateKeyPath
    {
        get => _settingsVpsPrivateKeyPath;
        set { _settingsVpsPrivateKeyPath = value ?? ""; OnPropertyChanged(); }
    }

    public string SettingsVpsRemotePath
    {
        get => _settingsVpsRemotePath;
        set { _settingsVpsRemotePath = value ?? ""; OnPropertyChanged(); }
    }

    public string SettingsVpsStatusText
    {
        get => _settingsVpsStatusText;
        set { _settingsVpsStatusText = value ?? ""; OnPropertyChanged(); }
    }

    /// <summary>
    /// This works like IsBusy: it raises CanExecuteChanged for all commands, so backup actions can
    /// be disabled while a backup runs.
    /// </summary>
    public bool IsBackupBusy
    {
        get => _isBackupBusy;
        set
        {
            _isBackupBusy = value;
            OnPropertyChanged();
            RaiseAllCanExecuteChanged();
        }
    }

    /// <summary>
    /// BackupLogText and the two selected-company fields below are plain notifying holders for the
    /// backup page.
    /// </summary>
    public string BackupLogText
    {
        get => _backupLogText;
        set
        {
            _backupLogText = value;
            OnPropertyChanged();
        }
    }

    public bool SelectedCompanyBackupMissing
    {
        get => _selectedCompanyBackupMissing;
        set
        {
            _selectedCompanyBackupMissing = value;
            OnPropertyChanged();
        }
    }

    public string SelectedCompanyBackupStatusText
    {
        get => _selectedCompanyBackupStatusText;
        set
        {
            _selectedCompanyBackupStatusText = value;
            OnPropertyChanged();
        }
    }

    // ===== Despre aplicație =====

    public string AboutAppName => "RENRENOR";
    /// <summary>
    /// The about texts are expression-bodied constants, so they never change at runtime and never
    /// raise notifications.
    /// </summary>
    public string AboutVersionText => "Versiunea 1.8";
    public string AboutLastUpdatedText => "Ultima actualizare: 16.09.2026";
    public string AboutSummary
        => "RENRENOR este aplicația de transfer de date pentru firmele administrate în SAGA C.3.0. "
         + "Centralizează, într-un singur loc, exportul și importul registrelor contabile, raportul "
         + "de cod fiscal (ANAF), backup-ul bazelor de date și rapoartele de activitate.";
    public string AboutDeveloperName => "Beltarel Development";
    public string AboutDeveloperWebsite => "www.renrenor.example";
    public string AboutDeveloperPhone => "+40 700 000 000";
    public string AboutContactPerson => "Andrei Ionescu";

    /// <summary>Verifică manual actualizările (butonul din pagina „Despre aplicație”).</summary>
    public ICommand CheckUpdatesCommand { get; private set; } = null!;

    /// <summary>Deschide pagina de descărcare când e disponibilă o actualizare.</summary>
    public ICommand OpenUpdateDownloadCommand { get; private set; } = null!;

    /// <summary>
    /// This installed-version text is a separate literal from AboutVersionText; the two share no
    /// source, so both must be edited when the version changes.
    /// </summary>
    public string UpdateCurrentVersionText => "Versiunea instalată: 1.8";

    public string UpdateStatusText
    {
        get => _updateStatusText;
        // A null status is stored as an empty string, so bound text never receives null.
        private set { _updateStatusText = value ?? ""; OnPropertyChanged(); }
    }

    /// <summary>
    /// HasUpdateNotes is computed from this text, so the setter raises a change for it as well;
    /// without that, the notes panel's visibility would not refresh.
    /// </summary>
    public string UpdateNotesText
    {
        get => _updateNotesText;
        private set
        {
            _updateNotesText = value ?? "";
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasUpdateNotes));
        }
    }

    /// <summary>
    /// Null, empty or whitespace-only notes all give false.
    /// </summary>
    public bool HasUpdateNotes => !string.IsNullOrWhiteSpace(UpdateNotesText);

    public string UpdateServerVersionText
    {
        get => _updateServerVersionText;
        // Null is shown as "—" instead of blank; UpdateTypeText follows the same rule.
        private set { _updateServerVersionText = value ?? "—"; OnPropertyChanged(); }
    }

    public string UpdateTypeText
    {
        get => _updateTypeText;
        private set { _updateTypeText = value ?? "—"; OnPropertyChanged(); }
    }

    /// <summary>
    /// The setter returns early when the value is unchanged, so dependent notifications and the
    /// event fire only on a real change from false to true or from true to false.
    /// </summary>
    public bool UpdateAvailable
    {
        get => _updateAvailable;
        private set
        {
            if (_updateAvailable == value)
            {
                return;
            }

            _updateAvailable = value;
            OnPropertyChanged();
            // UpdateBadgeText and HasUpdateBadge are computed from UpdateAvailable, so they are
            // raised here by name.
            OnPropertyChanged(nameof(UpdateBadgeText));
            OnPropertyChanged(nameof(HasUpdateBadge));
            (OpenUpdateDownloadCommand as RelayCommand)?.RaiseCanExecuteChanged();
            // The event fires after the property notifications and the command refresh, so
            // handlers see the new value already in place.
            UpdateAvailableChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// This is an alias of UpdateAvailable for badge visibility binding.
    /// </summary>
    public bool HasUpdateBadge => UpdateAvailable;

    /// <summary>
    /// The badge shows "1" when an update is available and an empty string otherwise.
    /// </summary>
    public string UpdateBadgeText => UpdateAvailable ? "1" : "";

    /// <summary>Se declanșează când <see cref="UpdateAvailable"/> se schimbă (badge meniu).</summary>
    public event EventHandler? UpdateAvailableChanged;

    /// <summary>
    /// Only CheckUpdatesCommand is refreshed here, so a manual check cannot be started while
    /// another check is running; other commands are not re-queried.
    /// </summary>
    public bool UpdateBusy
    {
        get => _updateBusy;
        private set
        {
            _updateBusy = value;
            OnPropertyChanged();
            (CheckUpdatesCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// This uses the pending update's download address. It falls back to the fixed support address
    /// when there is no pending update or when the update carries no address.
    /// </summary>
    public string UpdateDownloadUrl
        => _pendingUpdate?.DownloadUrl ?? "https://updates.example/suport";
}
