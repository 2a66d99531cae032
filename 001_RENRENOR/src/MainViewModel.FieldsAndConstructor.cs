/*
 * Holds the state behind the main window and wires it together: a property-change-notifying view
 * model that keeps the observable collections the pages bind to, plus one private field per bound
 * text, flag or input with its starting value. The constructor creates the remaining collections,
 * loads saved settings and builds the commands. Each command is paired with a predicate that
 * blocks it while a related busy flag is set or while the input it needs is missing. The
 * constructor then runs the first company scan, starts the backup scheduler and fires the license,
 * module-count, report, dashboard and server license refreshes in a fixed order. The dispatcher
 * queue is captured from the constructing thread, so the view model has to be created on the UI
 * thread.
 */
using RENRENOR.Infrastructure;
using RENRENOR.Infrastructure.About;
using RENRENOR.Infrastructure.BankStatement;
using RENRENOR.Infrastructure.Backup;
using RENRENOR.Infrastructure.Clone;
using RENRENOR.Infrastructure.Fiscal;
using RENRENOR.Infrastructure.Licensing;
using RENRENOR.Infrastructure.Portfolio;
using RENRENOR.Infrastructure.PaymentOrders;
using RENRENOR.Infrastructure.Reporting;
using RENRENOR.Core;
using Microsoft.UI.Dispatching;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace RENRENOR;

public sealed partial class MainViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Field initializers run as part of construction, so this captures the queue of whichever
    /// thread creates the view model; GetForCurrentThread returns null on a thread that has no
    /// dispatcher queue, which makes creation on the UI thread a precondition for anything that
    /// later posts work through this field.
    /// </summary>
    private readonly DispatcherQueue _dispatcherQueue = DispatcherQueue.GetForCurrentThread();

    /// <summary>
    /// These collections are get-only and are not reassigned anywhere in this constructor, so the
    /// instance a view binds to stays the same for the view model's lifetime; updates have to
    /// change the contents in place rather than swap in a new collection.
    /// </summary>
    public ObservableCollection<SagaCompany> Companies { get; } = [];
    public ObservableCollection<SagaCompany> FilteredCompanies { get; } = [];
    /// <summary>
    /// Fixed, read-only captions. The matching Home…Empty and PortfolioAlertsEmpty flags declared
    /// further down all start as true, consistent with the collections they sit beside, which start
    /// with no items.
    /// </summary>
    public string HomeTopCompaniesEmptyText { get; } = "Nicio firmă cu activitate de transfer încă. Rulează un export sau un import pentru a popula clasamentul.";
    public string HomeTopModulesEmptyText { get; } = "Nu există încă module transferate. Activitatea va apărea aici după primele operațiuni.";
    public string HomeTopCuisEmptyText { get; } = "Nicio interogare CUI încă. Folosește modulul Raport cod fiscal pentru a căuta firme la ANAF.";
    public string HomeMissingBackupsEmptyText { get; } = "Toate firmele conectate au cel puțin un backup în Backup_Arhive.";
    public string HomeRecentBackupsEmptyText { get; } = "Nu există încă arhive de backup. Creează un backup din modulul Backup.";
    public string PortfolioEmptyText { get; } = "Nicio alertă pe portofoliu. Firmele au backup recent și nu sunt inactive / neînrolate e-Factura (după verificarea ANAF din această sesiune).";
    public ObservableCollection<PaymentOrderDocument> PaymentOrderDocuments { get; } = [];
    public ObservableCollection<PaymentOrderDocument> FilteredPaymentOrderDocuments { get; } = [];
    public ObservableCollection<PaymentOrderCompany> PaymentOrderCompanies { get; } = [];
    public ObservableCollection<PaymentOrderCompany> FilteredPaymentOrderCompanies { get; } = [];
    public ObservableCollection<PaymentOrderCatalogItem> PaymentOrderTreasurySuggestions { get; } = [];
    public ObservableCollection<PaymentOrderCatalogItem> PaymentOrderObligationSuggestions { get; } = [];

    /// <summary>
    /// Keys are compared ignoring case, so two module names that differ only in letter case share
    /// one entry, and a later write under either spelling overwrites the earlier value.
    /// </summary>
    private readonly Dictionary<string, bool> _serverModules = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The rows here feed several command predicates in the constructor: the checked-row commands
    /// need at least one row with IsChecked set, and back-up-all needs at least one row. These
    /// checks rescan the collection each time the predicate is queried.
    /// </summary>
    public ObservableCollection<CompanyBackupInfo> BackupCompanies { get; } = [];
    private int _backupDestinationIndex = 2;
    private string _backupScheduleStatusText = "Programare inactivă.";
    private string _backupLogText = "";
    private string _selectedCompanyBackupStatusText = "Alege o firmă.";

    /// <summary>
    /// The ObservableCollection constructor copies the items of AboutInfo.Activities once, at
    /// construction; later changes to that source are not seen here, and changes made here do not
    /// flow back to it.
    /// </summary>
    public ObservableCollection<string> AboutActivities { get; } = new(AboutInfo.Activities);
    private string _updateStatusText = "Apasă „Verifică actualizări” pentru a interoga serverul Beltarel.";
    private string _updateNotesText = "";
    private string _updateServerVersionText = "—";
    private string _updateTypeText = "—";

    /// <summary>
    /// Created by a field initializer, so the licensing service exists before the constructor body
    /// runs RefreshLicense and RefreshLicenseFromServerAsync.
    /// </summary>
    private readonly LicensingService _lic = new();
    private string _licenseStatusText = "";
    private string _customerId = "";
    private string _licenseMachineId = "";
    private string _licenseLicensedTo = "—";
    private string _licenseExpiryText = "—";
    private string _licenseDaysLeftText = "—";
    private string _licenseSourceText = "—";
    private string _licenseTitleText = "Licență";
    private string _licenseBadgeText = "—";
    private string _licenseStoredKeyText = "—";
    private string _licenseLastCheckText = "—";
    private string _licenseActivatedAtText = "—";
    private string _renewCode = "";
    /// <summary>
    /// The working path and the settings-page path are kept as two independent fields that start
    /// with the same value; LoadSettingsIntoUi runs in the constructor ahead of the first company
    /// scan.
    /// </summary>
    private string _sagaRootPath = @"C:\SAGA C.3.0";
    private string _settingsSagaRootPath = @"C:\SAGA C.3.0";
    private bool _settingsNotifyOnActionComplete = true;
    private bool _settingsNotifyMissingBackup = true;
    private bool _settingsNotifyLicenseExpiringSoon = true;
    private int _settingsBackupStaleDaysIndex = 1;
    private string _bankStatementBankName = "—";
    private string _bankStatementIban = "";
    private string _bankStatementOwnerText = "—";
    private string _bankStatementPeriodText = "—";
    private string _bankStatementCurrencyText = "RON";
    private string _bankCreditLineInfoText = "Nu au fost detectate extrase pentru linii de credit.";
    private string _bankStatementDateText = "—";
    private string _bankStatementNumberText = "—";
    private string _bankStatementExtrasAccountText = "—";
    private string _bankStatementOpeningText = "—";
    private string _bankStatementClosingPdfText = "—";
    private string _bankStatementClosingCalcText = "—";
    private string _bankStatementJsonPath = "";
    private string _bankStatementStatusText = "Selectează firma și contul 5121, apoi extrasul PDF.";
    private string _bankStatementLogText = "";
    // Bank statement — totaluri debit/credit (PDF vs textul extras vs selecția curentă).
    private string _bankStatementPdfDebitText = "—";
    private string _bankStatementPdfCreditText = "—";
    private string _bankStatementReadDebitText = "—";
    private string _bankStatementReadCreditText = "—";
    private string _bankStatementSelectedDebitText = "—";
    private string _bankStatementSelectedCreditText = "—";
    private string _bankStatementTotalsStatusText = "Încarcă un extras PDF pentru verificarea totalurilor.";
    private string _bankStatementSelectedCountText = "0 selectate";
    private string _paymentOrderCompanyCif = "";
    private string _paymentOrderCompanyName = "";
    private string _paymentOrderCompanyAddress = "";
    private string _paymentOrderCompanyIban = "";
    private string _paymentOrderCompanyStatusText = "";
    private string _paymentOrderCompanySearchText = "";
    private string _paymentOrderTreasurySearchText = "";
    private string _paymentOrderObligationSearchText = "";
    private string _paymentOrderArchiveSearchText = "";
    /// <summary>
    /// Format "N" gives 32 hexadecimal digits with no hyphens. A fresh value is drawn for each
    /// view-model instance, so two instances never start with the same payment-order id.
    /// </summary>
    private string _paymentOrderId = Guid.NewGuid().ToString("N");
    /// <summary>
    /// "OP" is one of the two values the type commands assign; SetPaymentOrderTypeFvCommand
    /// switches to "FV" and SetPaymentOrderTypeOpCommand switches back.
    /// </summary>
    private string _paymentOrderType = "OP";
    private string _paymentOrderNumber = "";
    private string _paymentOrderAmount = "";
    private string _paymentOrderPayerName = "";
    private string _paymentOrderPayerCif = "";
    private string _paymentOrderPayerAddress = "";
    private string _paymentOrderPayerIban = "";
    private string _paymentOrderCommitmentCode = "";
    private string _paymentOrderIndicator = "";
    private string _paymentOrderProgramCode = "";
    private string _paymentOrderBeneficiaryName = "";
    private string _paymentOrderBeneficiaryCif = "";
    private string _paymentOrderBeneficiaryIban = "";
    private string _paymentOrderEvidenceNumber = "";
    private string _paymentOrderObligation = "";
    /// <summary>
    /// An empty string means neither transfer option is chosen. The two toggle commands set "N" or
    /// "U", or return to empty when the same option is toggled again.
    /// </summary>
    private string _paymentOrderTransferType = "";
    private string _paymentOrderIssueDate = "";
    private string _paymentOrderDebitDate = "";
    private string _paymentOrderExp = "";
    private string _paymentOrderTreasuryCode = "";
    private string _paymentOrderTaxObligationCode = "";
    private string _paymentOrderEmailTo = "";
    private string _paymentOrderEmailSubject = "";
    private string _paymentOrderEmailBody = "Vă transmitem documentul în atașament.";
    private bool _paymentOrderTwoPerPage = true;
    private string _paymentOrderStatusText = "Completează formularul.";
    private string _paymentOrderAmountWords = "";
    private string _paymentOrderPayerBankText = "";
    private string _paymentOrderBeneficiaryBankText = "";
    private string _paymentOrderPayerBic = "";
    private string _paymentOrderPayerBank = "";
    private string _paymentOrderBeneficiaryBic = "";
    private string _paymentOrderBeneficiaryBank = "";
    private string _paymentOrderInvalidCsv = "";
    private string _settingsStatusText = "";
    private string _settingsLicenseHintText = "";
    private string _settingsVpsHost = "";
    /// <summary>
    /// 22 is the standard SSH port, matching the SSH client library the program uses.
    /// </summary>
    private int _settingsVpsPort = 22;
    private string _settingsVpsUsername = "";
    private string _settingsVpsPassword = "";
    private string _settingsVpsPrivateKeyPath = "";
    private string _settingsVpsRemotePath = "/backups/saga";
    private string _settingsVpsStatusText = "";
    private string _settingsMailSmtpHost = "";
    private string _settingsMailSmtpUsername = "";
    private string _settingsMailSmtpPassword = "";
    private string _settingsMailFrom = "";
    /// <summary>
    /// 587 is the standard mail-submission port, and it pairs with the "tls" security default on
    /// the next line.
    /// </summary>
    private int _settingsMailSmtpPort = 587;
    private string _settingsMailSmtpSecurity = "tls";
    private bool _settingsMailSmtpUseSsl = true;
    private string _settingsMailTestStatusText = "";

    private string _portfolioTotalCountText = "0";
    private string _portfolioAnafCountText = "0";
    private string _portfolioEFacturaCountText = "0";
    private string _portfolioBackupCountText = "0";
    private string _portfolioSummaryText = "—";
    private bool _portfolioAlertsEmpty = true;

    private bool _cloneArticole = true;
    private bool _cloneClienti = true;
    private bool _cloneFurnizori = true;
    private bool _cloneConturi = true;
    private bool _clonePreserveArticolStock = true;
    private string _cloneLogText = "";

    private string _cloneSummaryText = "Alege sursa, nomenclatoarele și țintele, apoi previzualizează.";

    private string _homeBackupWithCountText = "0";
    private string _homeBackupWithoutCountText = "0";
    private string _homeBackupCoverageText = "—";
    private string _homeLastBackupText = "—";
    private string _homeBackupSummaryText = "—";
    private bool _homeMissingBackupsEmpty = true;
    private bool _homeRecentBackupsEmpty = true;

    private string _companySearchText = "";
    private string _companyFilterCountText = "Nicio firmă scanată";
    private string _logText = "";
    /// <summary>
    /// Both dates are computed once, when the view model is built, so they stay on the launch day
    /// if the app keeps running past midnight. AddMonths clamps to the end of the shorter month, so
    /// launching on the 31st of a month that follows a 30-day month gives the 30th.
    /// </summary>
    private DateTime _dateFrom = DateTime.Today.AddMonths(-1);
    private DateTime _dateTo = DateTime.Today;
    private string _dateIntervalText = "";

    /// <summary>
    /// The report window opens 30 days before the launch day and ends on the launch day itself,
    /// independent of the one-month transfer interval above.
    /// </summary>
    private DateTime _reportFrom = DateTime.Today.AddDays(-30);
    private DateTime _reportTo = DateTime.Today;
    private string _reportPeriodText = "";

    private string _reportTotalOpsText = "0";
    private string _reportFailedOpsText = "0 eșuate";
    private string _reportSuccessRateText = "—";
    private string _reportScannedCountText = "0";
    private string _reportActiveCompaniesText = "0";
    private string _reportMostActiveCompanyText = "—";
    private string _reportMostActiveModuleText = "—";
    private string _reportLastOperationText = "—";
    private string _reportScannedCompaniesText = "—";
    private string _homeConnectedCompaniesText = "0";
    private string _homeSelectedCompanyText = "—";
    private string _homeExportCountText = "0";
    private string _homeImportCountText = "0";
    private string _homeSuccessRateText = "—";
    private string _homeFailedOpsText = "—";
    private string _homeCuiLookupCountText = "0";
    private string _homeLastActivityText = "—";
    private string _homeTransferSummaryText = "—";
    private string _homeMostActiveModuleText = "—";
    private bool _homeTopCompaniesEmpty = true;
    private bool _homeTopModulesEmpty = true;
    private bool _homeTopCuisEmpty = true;

    private string _cuiValidatorInput = "";
    private string _cuiValidatorResultText = "";
    private string _cuiInfoWarningsText = "";

    // InfoCUI — fields populate after Verifica pe ANAF.
    private string _cuiInfoDenumire = "-";
    private string _cuiInfoNrRegCom = "-";
    private string _cuiInfoFormaJuridica = "-";
    private string _cuiInfoFormaOrganizare = "-";
    private string _cuiInfoFormaProprietate = "-";
    private string _cuiInfoCodCaen = "-";
    private string _cuiInfoDenumireCaen = "-";
    private string _cuiInfoAct = "-";
    private string _cuiInfoDataInregistrare = "-";
    private string _cuiInfoStareInregistrare = "-";
    private string _cuiInfoOrganFiscal = "-";
    private string _cuiInfoAdresaFiscala = "-";
    private string _cuiInfoAdresaSediu = "-";
    private string _cuiInfoTelefon = "-";
    private string _cuiInfoFax = "-";
    private string _cuiInfoCodPostal = "-";
    private string _cuiInfoIban = "-";
    private string _cuiInfoPlatitorTvaText = "-";
    private string _cuiInfoPlatitorTvaDetaliu = "";
    private string _cuiInfoTvaIncasareDetaliu = "";
    private string _cuiInfoSplitTvaDetaliu = "";
    private string _cuiInfoTvaIncasareText = "-";
    private string _cuiInfoSplitTvaText = "-";
    private string _cuiInfoInactivText = "-";
    private string _cuiInfoInactivDetaliu = "";
    private string _cuiInfoEFacturaText = "-";
    private string _cuiInfoDataInterogare = "-";

    private string _statusText = "Ready";
    private string _operationText = "—";
    private string _versionText = "v1.8";
    private string _progressText = "0%";
    private string _intrariCountText = "Alege o firmă validă.";
    private string _iesiriCountText = "Alege o firmă validă.";
    private string _jurnalBancaCountText = "Alege o firmă validă.";
    private string _registruCasaCountText = "Alege o firmă validă.";
    private string _intrariValutaCountText = "Alege o firmă validă.";
    private string _iesiriValutaCountText = "Alege o firmă validă.";
    private string _productieCountText = "Alege o firmă validă.";
    private string _productiePfCountText = "Alege o firmă validă.";
    private string _furnizoriCountText = "Alege o firmă validă.";
    private string _clientiCountText = "Alege o firmă validă.";
    private string _articoleCountText = "Alege o firmă validă.";
    /// <summary>
    /// Unlike the server-module map, these lookups use the default ordinal comparer, so their keys
    /// are case-sensitive.
    /// </summary>
    private readonly Dictionary<string, OperationCardItem> _exportOperationLookup = [];
    private readonly Dictionary<string, OperationCardItem> _importOperationLookup = [];

    public MainViewModel()
    {
        // The collections are created first, so none of them is still null when the settings load,
        // the commands are built and the first scan and refreshes run at the end of the
        // constructor.
        ExportOperations = new ObservableCollection<OperationCardItem>();
        ImportOperations = new ObservableCollection<OperationCardItem>();
        ReportTopOperations = new ObservableCollection<OperationFrequencyRow>();
        ReportCompanyActivity = new ObservableCollection<CompanyActivityRow>();
        HomeTopCompanies = new ObservableCollection<HomeRankedItem>();
        HomeTopModules = new ObservableCollection<HomeRankedItem>();
        HomeTopCuis = new ObservableCollection<HomeRankedItem>();
        HomeMissingBackups = new ObservableCollection<HomeRankedItem>();
        HomeRecentBackups = new ObservableCollection<HomeRankedItem>();
        PortfolioAlerts = new ObservableCollection<PortfolioAlert>();
        FilteredPortfolioAlerts = new ObservableCollection<PortfolioAlert>();
        CloneTargets = new ObservableCollection<CloneTargetItem>();
        ClonePreviewRows = new ObservableCollection<ClonePreviewRow>();
        BankAccounts5121 = new ObservableCollection<BankAccountItem>();
        BankStatementLines = new ObservableCollection<BankStatementLine>();
        BankStatementDayGroups = new ObservableCollection<BankStatementDayGroup>();
        CuiInfoBilantAni = new ObservableCollection<BilantYearItem>();
        // Settings are loaded before any command is built and before the company scan and the
        // refreshes at the end of the constructor.
        LoadSettingsIntoUi();

        // Renewing needs both an idle license state and a renew code that is not blank; a code
        // made only of whitespace counts as blank.
        RenewLicenseCommand = new RelayCommand(RenewLicense, () => !LicenseBusy && !string.IsNullOrWhiteSpace(RenewCode));
        RefreshLicenseCommand = new RelayCommand(RefreshLicenseFromServerAsync, () => !LicenseBusy);
        // The update check is wrapped in a lambda that discards the returned task, so the command
        // starts the check without waiting for it to finish.
        CheckUpdatesCommand = new RelayCommand(() => _ = CheckForUpdatesManualAsync(), () => !UpdateBusy);
        // Opening the download needs both conditions: the UpdateAvailable flag alone is not enough
        // unless a pending update object is also held.
        OpenUpdateDownloadCommand = new RelayCommand(OpenPendingUpdateDownload, () => UpdateAvailable && _pendingUpdate is not null);

        RescanCompaniesCommand = new RelayCommand(RescanCompaniesManual, () => !IsBusy);

        SaveSettingsCommand = new RelayCommand(SaveSettings);
        TestMailServerCommand = new RelayCommand(TestMailServerAsync, () => !IsMailTestBusy);
        BrowseSagaRootCommand = new RelayCommand(BrowseSagaRootAsync);

        // All 22 export and import commands (11 modules, each with an export and an import) share
        // the CanOperate predicate, so whatever blocks one of them blocks them all.
        ExportIesiriCommand = new RelayCommand(ExportIesiri, CanOperate);
        ExportIntrariCommand = new RelayCommand(ExportIntrari, CanOperate);
        ImportIesiriCommand = new RelayCommand(ImportIesiri, CanOperate);
        ImportIntrariCommand = new RelayCommand(ImportIntrari, CanOperate);
        ExportJurnalBancaCommand = new RelayCommand(ExportJurnalBanca, CanOperate);
        ImportJurnalBancaCommand = new RelayCommand(ImportJurnalBanca, CanOperate);
        ExportRegistruCasaCommand = new RelayCommand(ExportRegistruCasa, CanOperate);
        ImportRegistruCasaCommand = new RelayCommand(ImportRegistruCasa, CanOperate);
        ExportIntrariValutaCommand = new RelayCommand(ExportIntrariValuta, CanOperate);
        ImportIntrariValutaCommand = new RelayCommand(ImportIntrariValuta, CanOperate);
        ExportIesiriValutaCommand = new RelayCommand(ExportIesiriValuta, CanOperate);
        ImportIesiriValutaCommand = new RelayCommand(ImportIesiriValuta, CanOperate);
        ExportProductieCommand = new RelayCommand(ExportProductie, CanOperate);
        ImportProductieCommand = new RelayCommand(ImportProductie, CanOperate);
        ExportProductieProduseFiniteCommand = new RelayCommand(ExportProductieProduseFinite, CanOperate);
        ImportProductieProduseFiniteCommand = new RelayCommand(ImportProductieProduseFinite, CanOperate);
        ExportFurnizoriCommand = new RelayCommand(ExportFurnizori, CanOperate);
        ImportFurnizoriCommand = new RelayCommand(ImportFurnizori, CanOperate);
        ExportClientiCommand = new RelayCommand(ExportClienti, CanOperate);
        ImportClientiCommand = new RelayCommand(ImportClienti, CanOperate);
        ExportArticoleCommand = new RelayCommand(ExportArticole, CanOperate);
        ImportArticoleCommand = new RelayCommand(ImportArticole, CanOperate);
        // Runs only after every export and import command property has been assigned; moving it
        // above those lines would let it see them still unset.
        InitializeOperationCards();
        // No predicate is given, so the command always runs; a blank customer ID is skipped inside
        // the lambda, and nothing is copied and no message is shown in that case. Otherwise the
        // text goes to the clipboard through a WinRT data package.
        CopyCustomerIdCommand = new RelayCommand(() =>
        {
            if (!string.IsNullOrWhiteSpace(CustomerId))
            {
                var d = new Windows.ApplicationModel.DataTransfer.DataPackage();
                d.SetText(CustomerId);
                Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(d);
                ShowMessage("Customer ID copiat.", "Licență", 0x40u);
            }
        });
        GenerateReportCommand = new RelayCommand(GenerateReport);
        CheckCuiCommand = new RelayCommand(CheckCuiAction, () => !CuiInfoIsLoading);

        RefreshBackupStatusCommand = new RelayCommand(RefreshBackupStatusList, () => !IsBackupBusy);
        // Backing up the selected company depends on SelectedCompany, while the row-based commands
        // below depend on SelectedBackupRow. The two selections are separate, so either command
        // can be available without the other.
        CreateBackupCommand = new RelayCommand(CreateBackupForSelectedCompanyAsync, () => !IsBackupBusy && SelectedCompany is not null);
        CreateBackupForSelectedRowCommand = new RelayCommand(CreateBackupForSelectedRowAsync, () => !IsBackupBusy && SelectedBackupRow is not null);
        CreateBackupCheckedCommand = new RelayCommand(CreateBackupForCheckedAsync, () => !IsBackupBusy && BackupCompanies.Any(c => c.IsChecked));
        CreateBackupAllCommand = new RelayCommand(CreateBackupForAllAsync, () => !IsBackupBusy && BackupCompanies.Count > 0);
        SelectAllBackupCompaniesCommand = new RelayCommand(SelectAllBackupCompanies);
        ClearBackupSelectionCommand = new RelayCommand(ClearBackupSelection);
        // Testing a backup and restoring it to a separate folder use CanTestRow, while restoring
        // over the live data uses the separate CanRestoreLive check. A row can therefore allow a
        // test but not a live restore.
        TestSelectedBackupCommand = new RelayCommand(TestSelectedBackupAsync, () => !IsBackupBusy && CanTestRow(SelectedBackupRow));
        TestCheckedBackupsCommand = new RelayCommand(TestCheckedBackupsAsync, () => !IsBackupBusy && BackupCompanies.Any(c => c.IsChecked && CanTestRow(c)));
        RestoreSelectedToSafeFolderCommand = new RelayCommand(RestoreSelectedToSafeFolderAsync, () => !IsBackupBusy && CanTestRow(SelectedBackupRow));
        RestoreSelectedOverLiveCommand = new RelayCommand(RestoreSelectedOverLiveAsync, () => !IsBackupBusy && CanRestoreLive(SelectedBackupRow));

        // The portfolio refresh and, further down, the VPS connection test are also gated on
        // IsBackupBusy, so neither can start while a backup job is running.
        RefreshPortfolioCommand = new RelayCommand(RefreshPortfolioNow, () => !IsBackupBusy);

        PickBankStatementCommand = new RelayCommand(PickBankStatementAsync, () => !IsBankStatementBusy);
        ImportBankStatementCommand = new RelayCommand(ImportBankStatementAsync, () => !IsBankStatementBusy && _pendingBankStatementRows is { Count: > 0 });
        ExportBankStatementMt940Command = new RelayCommand(ExportBankStatementMt940Async, CanExportBankStatementMt940);
        ExportBankCreditLineMt940Command = new RelayCommand(ExportCreditLineMt940, CanExportBankCreditLineMt940);
        // JSON export is offered only after a statement has been parsed and its result is still
        // held in _lastBankStatementParse.
        ExportBankStatementJsonCommand = new RelayCommand(ExportBankStatementJson, () => !IsBankStatementBusy && _lastBankStatementParse is not null);
        // The property pattern also covers null: a null collection fails the match, just like an
        // empty one, so neither disables the command by throwing.
        SelectAllBankStatementCommand = new RelayCommand(SelectAllBankStatementLines, () =>
            BankStatementDayGroups is { Count: > 0 } && !IsBankStatementBusy);
        ClearBankStatementSelectionCommand = new RelayCommand(ClearBankStatementSelection, () =>
            BankStatementDayGroups is { Count: > 0 } && !IsBankStatementBusy);

        NewPaymentOrderCommand = new RelayCommand(NewPaymentOrder);
        // Saving, PDF export and printing share the PaymentOrderIsValid condition; e-mailing has
        // its own PaymentOrderCanSendEmail condition, so sending may be blocked while the other
        // three are allowed.
        SavePaymentOrderCommand = new RelayCommand(SavePaymentOrder, () => PaymentOrderIsValid);
        DeletePaymentOrderCommand = new RelayCommand(DeletePaymentOrder, () => SelectedPaymentOrder is not null);
        ExportPaymentOrderPdfCommand = new RelayCommand(ExportPaymentOrderPdfAsync, () => PaymentOrderIsValid);
        PrintPaymentOrderCommand = new RelayCommand(PrintPaymentOrderAsync, () => PaymentOrderIsValid);
        SendPaymentOrderEmailCommand = new RelayCommand(SendPaymentOrderEmailAsync, () => PaymentOrderCanSendEmail);
        ComputePaymentOrderTreasuryIbanCommand = new RelayCommand(ComputePaymentOrderTreasuryIban);
        SavePaymentOrderCompanyCommand = new RelayCommand(SavePaymentOrderCompany);
        LookupPaymentOrderCompanyAnafCommand = new RelayCommand(LookupPaymentOrderCompanyAnafAsync, () => !IsPaymentOrderCompanyLookupBusy);
        ChangePaymentOrderCompanyCommand = new RelayCommand(ChangePaymentOrderCompany);
        SetPaymentOrderTypeOpCommand = new RelayCommand(() => PaymentOrderType = "OP");
        SetPaymentOrderTypeFvCommand = new RelayCommand(() => PaymentOrderType = "FV");
        // Example: "" becomes "N" and then "" again on the next toggle; from "U" a normal toggle
        // goes straight to "N", so at most one option is ever set.
        TogglePaymentOrderTransferNormalCommand = new RelayCommand(() => PaymentOrderTransferType = PaymentOrderTransferType == "N" ? "" : "N");
        TogglePaymentOrderTransferUrgentCommand = new RelayCommand(() => PaymentOrderTransferType = PaymentOrderTransferType == "U" ? "" : "U");
        // The payment-order page opens on the stored companies and the full catalogs.
        LoadPaymentOrderCompanies();
        RefreshPaymentOrderCatalogSuggestions();

        PreviewCloneCommand = new RelayCommand(PreviewCloneAsync, CanPreviewClone);
        RunCloneCommand = new RelayCommand(RunCloneAsync, CanRunClone);
        SelectAllCloneTargetsCommand = new RelayCommand(SelectAllCloneTargets);
        ClearCloneTargetsCommand = new RelayCommand(ClearCloneTargets);

        TestVpsConnectionCommand = new RelayCommand(TestVpsConnectionAsync, () => !IsBackupBusy);

        // The first company scan runs before the backup scheduler starts.
        RescanCompanies(true);
        StartBackupScheduler();
        UpdateDateIntervalText();
        // These three assignments come after the scan and scheduler start, so any status,
        // operation text or progress value those calls left behind is reset to the idle values.
        StatusText = "Ready";
        OperationText = "—";
        ProgressValue = 0;

        // The local license state is refreshed before the module counts, the report and the
        // dashboard, and the server-side license refresh is started last.
        RefreshLicense();
        RefreshModuleCountsAsync();
        UpdateReportPeriodText();
        GenerateReport();
        RefreshHomeDashboard();
        RefreshLicenseFromServerAsync();
    }
}
