/*
 * Holds the bindable screen state for bank statement import and totals, payment order editing, app
 * settings, tax ID (CUI) lookup results, and modules the server can switch off. Most properties
 * store a backing field and raise PropertyChanged so WinUI bindings refresh. Many setters also
 * start follow-up work: refiltering lists, recomputing the treasury IBAN, reloading documents when
 * a company is picked, or re-raising CanExecute on commands. Payment order edits feed validation,
 * and the valid and saved flags together decide which save, export, print and email commands can
 * run. Module visibility combines local settings flags with a server dictionary; when the
 * dictionary is empty or has no entry for a module, that module counts as enabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using RENRENOR.Infrastructure;
using RENRENOR.Infrastructure.PaymentOrders;
using Microsoft.UI.Xaml.Media;

namespace RENRENOR;

public sealed partial class MainViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// The bank statement properties below simply store the value, null included, and notify. They
    /// do no equality check, so assigning the same value again still raises PropertyChanged.
    /// </summary>
    public string BankStatementJsonPath
    {
        get => _bankStatementJsonPath;
        set { _bankStatementJsonPath = value; OnPropertyChanged(nameof(BankStatementJsonPath)); }
    }

    public string BankStatementStatusText
    {
        get => _bankStatementStatusText;
        set { _bankStatementStatusText = value; OnPropertyChanged(nameof(BankStatementStatusText)); }
    }

    public string BankStatementLogText
    {
        get => _bankStatementLogText;
        set { _bankStatementLogText = value; OnPropertyChanged(nameof(BankStatementLogText)); }
    }

    /// <summary>
    /// Besides notifying, this calls RaiseAllCanExecuteChanged so every command re-evaluates
    /// CanExecute when the busy state flips. Without it, buttons could stay enabled during a run or
    /// stay disabled after it ends.
    /// </summary>
    public bool IsBankStatementBusy
    {
        get => _isBankStatementBusy;
        set { _isBankStatementBusy = value; OnPropertyChanged(nameof(IsBankStatementBusy)); RaiseAllCanExecuteChanged(); }
    }

    /// <summary>
    /// Three debit/credit text pairs (PDF, read, selected) exist only for display. These setters
    /// store text and compute nothing from it.
    /// </summary>
    public string BankStatementPdfDebitText
    {
        get => _bankStatementPdfDebitText;
        set { _bankStatementPdfDebitText = value; OnPropertyChanged(nameof(BankStatementPdfDebitText)); }
    }

    public string BankStatementPdfCreditText
    {
        get => _bankStatementPdfCreditText;
        set { _bankStatementPdfCreditText = value; OnPropertyChanged(nameof(BankStatementPdfCreditText)); }
    }

    public string BankStatementReadDebitText
    {
        get => _bankStatementReadDebitText;
        set { _bankStatementReadDebitText = value; OnPropertyChanged(nameof(BankStatementReadDebitText)); }
    }

    public string BankStatementReadCreditText
    {
        get => _bankStatementReadCreditText;
        set { _bankStatementReadCreditText = value; OnPropertyChanged(nameof(BankStatementReadCreditText)); }
    }

    public string BankStatementSelectedDebitText
    {
        get => _bankStatementSelectedDebitText;
        set { _bankStatementSelectedDebitText = value; OnPropertyChanged(nameof(BankStatementSelectedDebitText)); }
    }

    public string BankStatementSelectedCreditText
    {
        get => _bankStatementSelectedCreditText;
        set { _bankStatementSelectedCreditText = value; OnPropertyChanged(nameof(BankStatementSelectedCreditText)); }
    }

    public string BankStatementTotalsStatusText
    {
        get => _bankStatementTotalsStatusText;
        set { _bankStatementTotalsStatusText = value; OnPropertyChanged(nameof(BankStatementTotalsStatusText)); }
    }

    public string BankStatementSelectedCountText
    {
        get => _bankStatementSelectedCountText;
        set { _bankStatementSelectedCountText = value; OnPropertyChanged(nameof(BankStatementSelectedCountText)); }
    }

    /// <summary>
    /// This is a stored flag only. The setter does not compare the debit/credit texts above, so
    /// whoever fills the totals must also set it.
    /// </summary>
    public bool BankStatementTotalsMismatch
    {
        get => _bankStatementTotalsMismatch;
        set { _bankStatementTotalsMismatch = value; OnPropertyChanged(nameof(BankStatementTotalsMismatch)); }
    }

    /// <summary>
    /// Null becomes "" so the filter never sees null. Every assignment, including each keystroke
    /// from a two-way binding, refilters the company list at once.
    /// </summary>
    public string PaymentOrderCompanySearchText
    {
        get => _paymentOrderCompanySearchText;
        set
        {
            _paymentOrderCompanySearchText = value ?? "";
            OnPropertyChanged(nameof(PaymentOrderCompanySearchText));
            ApplyPaymentOrderCompanyFilter();
        }
    }

    /// <summary>
    /// Same pattern as the company search: null becomes "" and each change reapplies the archive
    /// filter immediately.
    /// </summary>
    public string PaymentOrderArchiveSearchText
    {
        get => _paymentOrderArchiveSearchText;
        set
        {
            _paymentOrderArchiveSearchText = value ?? "";
            OnPropertyChanged(nameof(PaymentOrderArchiveSearchText));
            ApplyPaymentOrderArchiveFilter();
        }
    }

    /// <summary>
    /// The treasury and obligation search boxes both call RefreshPaymentOrderCatalogSuggestions, so
    /// typing in either one rebuilds the catalog suggestions.
    /// </summary>
    public string PaymentOrderTreasurySearchText
    {
        get => _paymentOrderTreasurySearchText;
        set
        {
            _paymentOrderTreasurySearchText = value ?? "";
            OnPropertyChanged(nameof(PaymentOrderTreasurySearchText));
            RefreshPaymentOrderCatalogSuggestions();
        }
    }

    public string PaymentOrderObligationSearchText
    {
        get => _paymentOrderObligationSearchText;
        set
        {
            _paymentOrderObligationSearchText = value ?? "";
            OnPropertyChanged(nameof(PaymentOrderObligationSearchText));
            RefreshPaymentOrderCatalogSuggestions();
        }
    }

    /// <summary>
    /// A null selection only clears the field. The search text, treasury code and IBAN keep their
    /// previous values.
    /// </summary>
    public PaymentOrderCatalogItem SelectedPaymentOrderTreasury
    {
        get => _selectedPaymentOrderTreasury;
        set
        {
            _selectedPaymentOrderTreasury = value;
            OnPropertyChanged(nameof(SelectedPaymentOrderTreasury));
            if (value != null)
            {
                // This writes the backing field directly, not through
                // PaymentOrderTreasurySearchText. Showing the picked label therefore does not call
                // RefreshPaymentOrderCatalogSuggestions again; it only notifies the binding.
                _paymentOrderTreasurySearchText = value.Label;
                OnPropertyChanged(nameof(PaymentOrderTreasurySearchText));
                PaymentOrderTreasuryCode = value.Code;
                // The treasury IBAN is recomputed after the code is set, so the computation sees
                // the newly chosen code.
                ComputePaymentOrderTreasuryIban();
            }
        }
    }

    public PaymentOrderCatalogItem SelectedPaymentOrderObligation
    {
        get => _selectedPaymentOrderObligation;
        set
        {
            _selectedPaymentOrderObligation = value;
            OnPropertyChanged(nameof(SelectedPaymentOrderObligation));
            if (value != null)
            {
                // Mirrors the treasury selection. The label goes straight into the backing field
                // to avoid a suggestion refresh, then the code is set and the same IBAN
                // computation runs again.
                _paymentOrderObligationSearchText = value.Label;
                OnPropertyChanged(nameof(PaymentOrderObligationSearchText));
                PaymentOrderTaxObligationCode = value.Code;
                ComputePaymentOrderTreasuryIban();
            }
        }
    }

    /// <summary>
    /// The four derived company display properties are notified here because they have no setters
    /// of their own. When a new one is added, it must be raised here as well.
    /// </summary>
    public PaymentOrderCompany? SelectedPaymentOrderCompany
    {
        get => _selectedPaymentOrderCompany;
        set
        {
            _selectedPaymentOrderCompany = value;
            OnPropertyChanged(nameof(SelectedPaymentOrderCompany));
            OnPropertyChanged(nameof(PaymentOrderHasSelectedCompany));
            OnPropertyChanged(nameof(PaymentOrderCompanyTitle));
            OnPropertyChanged(nameof(PaymentOrderCompanyNameDisplay));
            OnPropertyChanged(nameof(PaymentOrderCompanyCifDisplay));
            // Order matters: the company is touched, its documents are loaded, and only then is a
            // fresh order started. Clearing the selection to null leaves the loaded documents and
            // the current form as they were.
            if (value != null)
            {
                PaymentOrderService.TouchCompany(value);
                LoadPaymentOrderDocuments();
                NewPaymentOrder();
            }
        }
    }

    public bool PaymentOrderHasSelectedCompany => SelectedPaymentOrderCompany != null;

    /// <summary>
    /// All three displays fall back when no company is selected. Title and name show the prompt
    /// text, and the CIF line shows an empty string instead of a bare "CIF ".
    /// </summary>
    public string PaymentOrderCompanyTitle =>
        SelectedPaymentOrderCompany == null ? "Alege o firmă" : SelectedPaymentOrderCompany.DisplayName;

    public string PaymentOrderCompanyNameDisplay =>
        SelectedPaymentOrderCompany == null ? "Alege o firmă" : SelectedPaymentOrderCompany.Name;

    public string PaymentOrderCompanyCifDisplay =>
        SelectedPaymentOrderCompany == null ? "" : "CIF " + SelectedPaymentOrderCompany.Cif;

    /// <summary>
    /// The company edit fields turn null into "" so later string handling never sees null. Unlike
    /// the order fields, they do not go through SetPaymentOrderField.
    /// </summary>
    public string PaymentOrderCompanyCif
    {
        get => _paymentOrderCompanyCif;
        set { _paymentOrderCompanyCif = value ?? ""; OnPropertyChanged(nameof(PaymentOrderCompanyCif)); }
    }

    public string PaymentOrderCompanyName
    {
        get => _paymentOrderCompanyName;
        set { _paymentOrderCompanyName = value ?? ""; OnPropertyChanged(nameof(PaymentOrderCompanyName)); }
    }

    public string PaymentOrderCompanyAddress
    {
        get => _paymentOrderCompanyAddress;
        set { _paymentOrderCompanyAddress = value ?? ""; OnPropertyChanged(nameof(PaymentOrderCompanyAddress)); }
    }

    public string PaymentOrderCompanyIban
    {
        get => _paymentOrderCompanyIban;
        set { _paymentOrderCompanyIban = value ?? ""; OnPropertyChanged(nameof(PaymentOrderCompanyIban)); }
    }

    public string PaymentOrderCompanyStatusText
    {
        get => _paymentOrderCompanyStatusText;
        private set { _paymentOrderCompanyStatusText = value ?? ""; OnPropertyChanged(nameof(PaymentOrderCompanyStatusText)); }
    }

    /// <summary>
    /// Re-raises CanExecute only on the lookup command. The 'as' cast with '?.' means nothing
    /// happens if that command is null or is not a RelayCommand.
    /// </summary>
    public bool IsPaymentOrderCompanyLookupBusy
    {
        get => _isPaymentOrderCompanyLookupBusy;
        private set
        {
            _isPaymentOrderCompanyLookupBusy = value;
            OnPropertyChanged(nameof(IsPaymentOrderCompanyLookupBusy));
            (LookupPaymentOrderCompanyAnafCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// A non-null order is loaded into the form. The delete command is re-evaluated on every
    /// assignment, including null, so delete can turn off when the selection is cleared.
    /// </summary>
    public PaymentOrderDocument? SelectedPaymentOrder
    {
        get => _selectedPaymentOrder;
        set
        {
            _selectedPaymentOrder = value;
            OnPropertyChanged(nameof(SelectedPaymentOrder));
            if (value != null) LoadPaymentOrder(value);
            (DeletePaymentOrderCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }
    }

    public string PaymentOrderType
    {
        get => _paymentOrderType;
        set
        {
            // Only "FV", in any letter case, gives "FV". Anything else, including null or "",
            // becomes "OP". For example, "fv" becomes "FV" and "xyz" becomes "OP".
            var next = string.Equals(value, "FV", StringComparison.OrdinalIgnoreCase)
                ? "FV"
                : "OP";
            // This is computed before the assignment, because the number is only reassigned on a
            // real change of type.
            var changed = !string.Equals(_paymentOrderType, next, StringComparison.Ordinal);
            _paymentOrderType = next;
            OnPropertyChanged(nameof(PaymentOrderType));
            OnPropertyChanged(nameof(PaymentOrderIsOp));
            OnPropertyChanged(nameof(PaymentOrderFormTitle));
            // Every assignment resets two-per-page to match the type (true for OP, false for FV).
            // A manual choice is overwritten even when the type did not change.
            PaymentOrderTwoPerPage = _paymentOrderType == "OP";
            // A new number is taken only when the type really changed,
            // _paymentOrderValidationQuiet is off, and the order is not saved yet. Re-setting the
            // same type, or switching type on a saved order, keeps the existing number.
            if (changed
                && !_paymentOrderValidationQuiet
                && !PaymentOrderIsSaved)
                AssignNextPaymentOrderNumber();
            // Dirty marking, the email subject refresh and revalidation run on every assignment,
            // even when the normalized type is unchanged.
            MarkPaymentOrderDirty();
            RefreshPaymentOrderEmailSubject();
            RefreshPaymentOrderValidation();
        }
    }

    public bool PaymentOrderIsOp => PaymentOrderType == "OP";

    /// <summary>
    /// This title follows the type, but the setter above does not raise PaymentOrderIsOp or this
    /// title on its own. They change only because PaymentOrderType's setter raises them explicitly.
    /// </summary>
    public string PaymentOrderFormTitle => PaymentOrderIsOp ? "ORDIN DE PLATA" : "Foaie de varsamant";

    /// <summary>
    /// The editable form fields all route through SetPaymentOrderField with their own property
    /// name. Any common per-field side effect belongs there, and a new form field should use it
    /// too.
    /// </summary>
    public string PaymentOrderNumber
    {
        get => _paymentOrderNumber;
        set => SetPaymentOrderField(ref _paymentOrderNumber, value, nameof(PaymentOrderNumber));
    }

    public string PaymentOrderAmount
    {
        get => _paymentOrderAmount;
        set => SetPaymentOrderField(ref _paymentOrderAmount, value, nameof(PaymentOrderAmount));
    }

    public string PaymentOrderPayerName
    {
        get => _paymentOrderPayerName;
        set => SetPaymentOrderField(ref _paymentOrderPayerName, value, nameof(PaymentOrderPayerName));
    }

    public string PaymentOrderPayerCif
    {
        get => _paymentOrderPayerCif;
        set => SetPaymentOrderField(ref _paymentOrderPayerCif, value, nameof(PaymentOrderPayerCif));
    }

    public string PaymentOrderPayerAddress
    {
        get => _paymentOrderPayerAddress;
        set => SetPaymentOrderField(ref _paymentOrderPayerAddress, value, nameof(PaymentOrderPayerAddress));
    }

    public string PaymentOrderPayerIban
    {
        get => _paymentOrderPayerIban;
        set => SetPaymentOrderField(ref _paymentOrderPayerIban, value, nameof(PaymentOrderPayerIban));
    }

    public string PaymentOrderCommitmentCode
    {
        get => _paymentOrderCommitmentCode;
        set => SetPaymentOrderField(ref _paymentOrderCommitmentCode, value, nameof(PaymentOrderCommitmentCode));
    }

    public string PaymentOrderIndicator
    {
        get => _paymentOrderIndicator;
        set => SetPaymentOrderField(ref _paymentOrderIndicator, value, nameof(PaymentOrderIndicator));
    }

    public string PaymentOrderProgramCode
    {
        get => _paymentOrderProgramCode;
        set => SetPaymentOrderField(ref _paymentOrderProgramCode, value, nameof(PaymentOrderProgramCode));
    }

    public string PaymentOrderBeneficiaryName
    {
        get => _paymentOrderBeneficiaryName;
        set => SetPaymentOrderField(ref _paymentOrderBeneficiaryName, value, nameof(PaymentOrderBeneficiaryName));
    }

    public string PaymentOrderBeneficiaryCif
    {
        get => _paymentOrderBeneficiaryCif;
        set => SetPaymentOrderField(ref _paymentOrderBeneficiaryCif, value, nameof(PaymentOrderBeneficiaryCif));
    }

    public string PaymentOrderBeneficiaryIban
    {
        get => _paymentOrderBeneficiaryIban;
        set => SetPaymentOrderField(ref _paymentOrderBeneficiaryIban, value, nameof(PaymentOrderBeneficiaryIban));
    }

    public string PaymentOrderEvidenceNumber
    {
        get => _paymentOrderEvidenceNumber;
        set => SetPaymentOrderField(ref _paymentOrderEvidenceNumber, value, nameof(PaymentOrderEvidenceNumber));
    }

    public string PaymentOrderObligation
    {
        get => _paymentOrderObligation;
        set => SetPaymentOrderField(ref _paymentOrderObligation, value, nameof(PaymentOrderObligation));
    }

    public string PaymentOrderTransferType
    {
        get => _paymentOrderTransferType;
        set
        {
            // Only exact, case-sensitive "U" or "N" is kept. Anything else, including "u", null or
            // "X", becomes "", meaning no transfer type is chosen.
            _paymentOrderTransferType = value == "U"
                ? "U"
                : value == "N"
                    ? "N"
                    : "";
            OnPropertyChanged(nameof(PaymentOrderTransferType));
            OnPropertyChanged(nameof(PaymentOrderTransferNormalMark));
            OnPropertyChanged(nameof(PaymentOrderTransferUrgentMark));
            // This setter does not use SetPaymentOrderField, so it calls MarkPaymentOrderDirty and
            // RefreshPaymentOrderValidation itself after raising the two mark properties.
            MarkPaymentOrderDirty();
            RefreshPaymentOrderValidation();
        }
    }

    /// <summary>
    /// At most one of the two boxes gets an "X". With an empty type, both are blank.
    /// </summary>
    public string PaymentOrderTransferNormalMark => PaymentOrderTransferType == "N" ? "X" : "";

    public string PaymentOrderTransferUrgentMark => PaymentOrderTransferType == "U" ? "X" : "";

    /// <summary>
    /// The debit date and the next few outputs have private setters: the form cannot edit them, and
    /// this class fills them. Null is stored as "".
    /// </summary>
    public string PaymentOrderDebitDate
    {
        get => _paymentOrderDebitDate;
        private set { _paymentOrderDebitDate = value ?? ""; OnPropertyChanged(nameof(PaymentOrderDebitDate)); }
    }

    public string PaymentOrderExp
    {
        get => _paymentOrderExp;
        private set { _paymentOrderExp = value ?? ""; OnPropertyChanged(nameof(PaymentOrderExp)); }
    }

    public string PaymentOrderIssueDate
    {
        get => _paymentOrderIssueDate;
        set => SetPaymentOrderField(ref _paymentOrderIssueDate, value, nameof(PaymentOrderIssueDate));
    }

    /// <summary>
    /// The email fields only store and notify. Editing them does not mark the order dirty or
    /// revalidate it.
    /// </summary>
    public string PaymentOrderEmailTo
    {
        get => _paymentOrderEmailTo;
        set { _paymentOrderEmailTo = value ?? ""; OnPropertyChanged(nameof(PaymentOrderEmailTo)); }
    }

    public string PaymentOrderEmailSubject
    {
        get => _paymentOrderEmailSubject;
        set { _paymentOrderEmailSubject = value ?? ""; OnPropertyChanged(nameof(PaymentOrderEmailSubject)); }
    }

    public string PaymentOrderEmailBody
    {
        get => _paymentOrderEmailBody;
        set { _paymentOrderEmailBody = value ?? ""; OnPropertyChanged(nameof(PaymentOrderEmailBody)); }
    }

    public string PaymentOrderTreasuryCode
    {
        get => _paymentOrderTreasuryCode;
        set => SetPaymentOrderField(ref _paymentOrderTreasuryCode, value, nameof(PaymentOrderTreasuryCode));
    }

    public string PaymentOrderTaxObligationCode
    {
        get => _paymentOrderTaxObligationCode;
        set => SetPaymentOrderField(ref _paymentOrderTaxObligationCode, value, nameof(PaymentOrderTaxObligationCode));
    }

    /// <summary>
    /// PaymentOrderType's setter also writes this flag, so a user's toggle lasts only until the
    /// type is next assigned.
    /// </summary>
    public bool PaymentOrderTwoPerPage
    {
        get => _paymentOrderTwoPerPage;
        set { _paymentOrderTwoPerPage = value; OnPropertyChanged(nameof(PaymentOrderTwoPerPage)); }
    }

    public string PaymentOrderStatusText
    {
        get => _paymentOrderStatusText;
        private set { _paymentOrderStatusText = value ?? ""; OnPropertyChanged(nameof(PaymentOrderStatusText)); }
    }

    /// <summary>
    /// The amount in words, bank texts, BICs and invalid-field CSV are read-only outputs for the
    /// form. Each private setter turns null into "".
    /// </summary>
    public string PaymentOrderAmountWords
    {
        get => _paymentOrderAmountWords;
        private set { _paymentOrderAmountWords = value ?? ""; OnPropertyChanged(nameof(PaymentOrderAmountWords)); }
    }

    public string PaymentOrderPayerBankText
    {
        get => _paymentOrderPayerBankText;
        private set { _paymentOrderPayerBankText = value ?? ""; OnPropertyChanged(nameof(PaymentOrderPayerBankText)); }
    }

    public string PaymentOrderBeneficiaryBankText
    {
        get => _paymentOrderBeneficiaryBankText;
        private set { _paymentOrderBeneficiaryBankText = value ?? ""; OnPropertyChanged(nameof(PaymentOrderBeneficiaryBankText)); }
    }

    public string PaymentOrderPayerBic
    {
        get => _paymentOrderPayerBic;
        private set { _paymentOrderPayerBic = value ?? ""; OnPropertyChanged(nameof(PaymentOrderPayerBic)); }
    }

    public string PaymentOrderPayerBank
    {
        get => _paymentOrderPayerBank;
        private set { _paymentOrderPayerBank = value ?? ""; OnPropertyChanged(nameof(PaymentOrderPayerBank)); }
    }

    public string PaymentOrderBeneficiaryBic
    {
        get => _paymentOrderBeneficiaryBic;
        private set { _paymentOrderBeneficiaryBic = value ?? ""; OnPropertyChanged(nameof(PaymentOrderBeneficiaryBic)); }
    }

    public string PaymentOrderBeneficiaryBank
    {
        get => _paymentOrderBeneficiaryBank;
        private set { _paymentOrderBeneficiaryBank = value ?? ""; OnPropertyChanged(nameof(PaymentOrderBeneficiaryBank)); }
    }

    public string PaymentOrderInvalidCsv
    {
        get => _paymentOrderInvalidCsv;
        private set { _paymentOrderInvalidCsv = value ?? ""; OnPropertyChanged(nameof(PaymentOrderInvalidCsv)); }
    }

    public ImageSource? PaymentOrderBarcodeImage
    {
        get => _paymentOrderBarcodeImage;
        // PaymentOrderHasBarcode is computed from the field, so it is notified together with the
        // image.
        private set
        {
            _paymentOrderBarcodeImage = value;
            OnPropertyChanged(nameof(PaymentOrderBarcodeImage));
            OnPropertyChanged(nameof(PaymentOrderHasBarcode));
        }
    }

    public bool PaymentOrderHasBarcode => _paymentOrderBarcodeImage != null;

    public bool PaymentOrderIsValid
    {
        get => _paymentOrderIsValid;
        // There is no equality check, so every assignment notifies. The brush and
        // email-availability properties are raised, and the save, export, print and email commands
        // re-evaluate CanExecute.
        private set
        {
            _paymentOrderIsValid = value;
            OnPropertyChanged(nameof(PaymentOrderIsValid));
            OnPropertyChanged(nameof(PaymentOrderValidationBrush));
            OnPropertyChanged(nameof(PaymentOrderCanSendEmail));
            (SavePaymentOrderCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (ExportPaymentOrderPdfCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (PrintPaymentOrderCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (SendPaymentOrderEmailCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }
    }

    public bool PaymentOrderIsSaved
    {
        get => _paymentOrderIsSaved;
        // Saved state affects only email availability here. Save, export and print depend only on
        // validity.
        private set
        {
            _paymentOrderIsSaved = value;
            OnPropertyChanged(nameof(PaymentOrderIsSaved));
            OnPropertyChanged(nameof(PaymentOrderCanSendEmail));
            (SendPaymentOrderEmailCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Email needs all three at once: a valid order, already saved, and no email in progress. Any
    /// one of them failing disables sending.
    /// </summary>
    public bool PaymentOrderCanSendEmail => PaymentOrderIsValid && PaymentOrderIsSaved && !IsPaymentOrderEmailBusy;

    /// <summary>
    /// These are hex colour strings, green for valid and red for invalid, re-raised by the
    /// PaymentOrderIsValid setter.
    /// </summary>
    public string PaymentOrderValidationBrush => PaymentOrderIsValid
        ? "#147D3C"
        : "#B42323";

    public string SettingsSagaRootPath
    {
        get => _settingsSagaRootPath;
        set
        {
            // Null becomes "" and surrounding spaces are trimmed before comparing. For example, "
            // C:\Saga " followed by "C:\Saga" notifies only once.
            var next = (value ?? "").Trim();
            if (_settingsSagaRootPath == next)
                return;
            _settingsSagaRootPath = next;
            OnPropertyChanged(nameof(SettingsSagaRootPath));
        }
    }

    public bool SettingsMinimizeToTray
    {
        get => _settingsMinimizeToTray;
        set { _settingsMinimizeToTray = value; OnPropertyChanged(nameof(SettingsMinimizeToTray)); }
    }

    public bool SettingsNotifyOnActionComplete
    {
        get => _settingsNotifyOnActionComplete;
        set { _settingsNotifyOnActionComplete = value; OnPropertyChanged(nameof(SettingsNotifyOnActionComplete)); }
    }

    public bool SettingsNotifyMissingBackup
    {
        get => _settingsNotifyMissingBackup;
        set { _settingsNotifyMissingBackup = value; OnPropertyChanged(nameof(SettingsNotifyMissingBackup)); }
    }

    public bool SettingsNotifyLicenseExpiringSoon
    {
        get => _settingsNotifyLicenseExpiringSoon;
        set { _settingsNotifyLicenseExpiringSoon = value; OnPropertyChanged(nameof(SettingsNotifyLicenseExpiringSoon)); }
    }

    public int SettingsBackupStaleDaysIndex
    {
        get => _settingsBackupStaleDaysIndex;
        set
        {
            // The index always notifies and refreshes portfolio alerts, because the staleness
            // threshold those alerts use comes from it.
            _settingsBackupStaleDaysIndex = value;
            OnPropertyChanged(nameof(SettingsBackupStaleDaysIndex));
            RefreshPortfolioAlerts();
        }
    }

    /// <summary>
    /// Maps the picker index to days: 0 gives 7, 2 gives 30, and any other value (1, -1, 5) gives
    /// 15.
    /// </summary>
    public int BackupStaleDaysValue =>
        _settingsBackupStaleDaysIndex == 0 ? 7 : _settingsBackupStaleDaysIndex == 2 ? 30 : 15;

    /// <summary>
    /// Raised once, at the end of ApplyServerModules, after visibility and all module properties
    /// have been updated.
    /// </summary>
    public event EventHandler? OptionalModulesChanged;

    /// <summary>True când serverul nu a trimis lista de module sau nu a dezactivat modulul.</summary>
    public bool IsServerModuleEnabled(string? id)
    {
        // A blank id, or no module list received from the server, means enabled.
        if (string.IsNullOrWhiteSpace(id) || _serverModules.Count == 0)
            return true;
        // Only an explicit false disables a module. With {"chat": false, "fiscal": true}, "chat"
        // gives false, while "fiscal" and an unlisted "backup" give true.
        return !_serverModules.TryGetValue(id, out var on) || on;
    }

    /// <summary>
    /// Portfolio and clone also need their local settings switch. Every other tag depends only on
    /// the server list, and a blank tag counts as enabled.
    /// </summary>
    public bool IsNavModuleEnabled(string? tag)
    {
        if (string.IsNullOrWhiteSpace(tag))
            return true;
        if (tag == "portfolio")
            return EffectiveModulePortfolioEnabled;
        if (tag == "clone")
            return EffectiveModuleCloneEnabled;
        return IsServerModuleEnabled(tag);
    }

    /// <summary>
    /// These module flags have no setters. ApplyServerModules raises each one by name, so a new
    /// flag must be added to that list as well.
    /// </summary>
    public bool ServerModuleTransferEnabled => IsServerModuleEnabled("transfer");
    public bool ServerModuleExtrasEnabled => IsServerModuleEnabled("extras");
    public bool ServerModuleOrdersEnabled => IsServerModuleEnabled("orders");
    public bool ServerModuleBackupEnabled => IsServerModuleEnabled("backup");
    public bool ServerModuleChatEnabled => IsServerModuleEnabled("chat");
    public bool ServerModuleFiscalEnabled => IsServerModuleEnabled("fiscal");
    public bool ServerModuleReportsEnabled => IsServerModuleEnabled("reports");

    /// <summary>
    /// Both must allow the module: the local setting and the server. Either one can switch it off.
    /// </summary>
    public bool EffectiveModulePortfolioEnabled =>
        _settingsModulePortfolioEnabled && IsServerModuleEnabled("portfolio");

    public bool EffectiveModuleCloneEnabled =>
        _settingsModuleCloneEnabled && IsServerModuleEnabled("clone");

    public void ApplyServerModules(Dictionary<string, bool>? modules)
    {
        // The server list replaces the old one instead of merging into it. Passing null clears it,
        // which re-enables every module.
        _serverModules.Clear();
        if (modules != null)
        {
            // Entries are copied into the class's own dictionary, so later changes to the caller's
            // dictionary have no effect here.
            foreach (var kv in modules)
                _serverModules[kv.Key] = kv.Value;
        }

        // Card visibility is updated first, then the flags are notified, and the event comes last,
        // so listeners see the final state.
        ApplyTransferCardVisibility();
        OnPropertyChanged(nameof(ServerModuleTransferEnabled));
        OnPropertyChanged(nameof(ServerModuleExtrasEnabled));
        OnPropertyChanged(nameof(ServerModuleOrdersEnabled));
        OnPropertyChanged(nameof(ServerModuleBackupEnabled));
        OnPropertyChanged(nameof(ServerModuleChatEnabled));
        OnPropertyChanged(nameof(ServerModuleFiscalEnabled));
        OnPropertyChanged(nameof(ServerModuleReportsEnabled));
        OnPropertyChanged(nameof(EffectiveModulePortfolioEnabled));
        OnPropertyChanged(nameof(EffectiveModuleCloneEnabled));
        OptionalModulesChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A card whose Key is not in TransferCardModuleIds is always visible. A mapped card follows
    /// its module's server state. Export and import lists get the same rule.
    /// </summary>
    private void ApplyTransferCardVisibility()
    {
        foreach (var item in ExportOperations)
            item.IsVisible = !TransferCardModuleIds.TryGetValue(item.Key, out var mod) || IsServerModuleEnabled(mod);
        foreach (var item in ImportOperations)
            item.IsVisible = !TransferCardModuleIds.TryGetValue(item.Key, out var mod) || IsServerModuleEnabled(mod);
    }

    public bool SettingsModulePortfolioEnabled
    {
        get => _settingsModulePortfolioEnabled;
        set
        {
            // The early return on an unchanged value keeps a repeated assignment from persisting
            // again or rebuilding portfolio UI.
            if (_settingsModulePortfolioEnabled == value) return;
            _settingsModulePortfolioEnabled = value;
            OnPropertyChanged(nameof(SettingsModulePortfolioEnabled));
            OnPropertyChanged(nameof(EffectiveModulePortfolioEnabled));
            PersistOptionalModuleFlags();
            // Turning the module on refreshes the alerts, and turning it off clears the portfolio
            // UI. This follows the local flag only, whatever the server allows.
            if (value)
                RefreshPortfolioAlerts();
            else
                ClearPortfolioUi();
        }
    }

    public bool SettingsModuleCloneEnabled
    {
        get => _settingsModuleCloneEnabled;
        set
        {
            // Same guard as portfolio, but here a change is only persisted. No UI is refreshed or
            // cleared.
            if (_settingsModuleCloneEnabled == value) return;
            _settingsModuleCloneEnabled = value;
            OnPropertyChanged(nameof(SettingsModuleCloneEnabled));
            OnPropertyChanged(nameof(EffectiveModuleCloneEnabled));
            PersistOptionalModuleFlags();
        }
    }

    public string SettingsStatusText
    {
        get => _settingsStatusText;
        set { _settingsStatusText = value; OnPropertyChanged(nameof(SettingsStatusText)); }
    }

    public string SettingsLicenseHintText
    {
        get => _settingsLicenseHintText;
        set { _settingsLicenseHintText = value; OnPropertyChanged(nameof(SettingsLicenseHintText)); }
    }

    /// <summary>
    /// The validator input and result properties store the value as given, without trimming or null
    /// handling.
    /// </summary>
    public string CuiValidatorInput
    {
        get => _cuiValidatorInput;
        set { _cuiValidatorInput = value; OnPropertyChanged(nameof(CuiValidatorInput)); }
    }

    public string CuiValidatorResultText
    {
        get => _cuiValidatorResultText;
        set { _cuiValidatorResultText = value; OnPropertyChanged(nameof(CuiValidatorResultText)); }
    }

    public bool CuiValidatorHasResult
    {
        get => _cuiValidatorHasResult;
        set { _cuiValidatorHasResult = value; OnPropertyChanged(nameof(CuiValidatorHasResult)); }
    }

    public bool CuiValidatorIsInvalid
    {
        get => _cuiValidatorIsInvalid;
        set { _cuiValidatorIsInvalid = value; OnPropertyChanged(nameof(CuiValidatorIsInvalid)); }
    }

    public bool CuiInfoIsLoading
    {
        get => _cuiInfoIsLoading;
        // Loading state also re-evaluates CanExecute on the check command, so its button can
        // reflect whether a lookup is running.
        set { _cuiInfoIsLoading = value; OnPropertyChanged(nameof(CuiInfoIsLoading)); (CheckCuiCommand as RelayCommand)?.RaiseCanExecuteChanged(); }
    }

    public bool CuiInfoHasData
    {
        get => _cuiInfoHasData;
        set { _cuiInfoHasData = value; OnPropertyChanged(nameof(CuiInfoHasData)); }
    }

    public bool CuiInfoHasWarnings
    {
        get => _cuiInfoHasWarnings;
        set { _cuiInfoHasWarnings = value; OnPropertyChanged(nameof(CuiInfoHasWarnings)); }
    }

    public string CuiInfoWarningsText
    {
        get => _cuiInfoWarningsText;
        set { _cuiInfoWarningsText = value; OnPropertyChanged(nameof(CuiInfoWarningsText)); }
    }

    /// <summary>
    /// HasBilant and HasNoBilant are independent flags. Nothing here keeps them opposite, so each
    /// one has to be assigned.
    /// </summary>
    public bool CuiInfoHasBilant
    {
        get => _cuiInfoHasBilant;
        set { _cuiInfoHasBilant = value; OnPropertyChanged(nameof(CuiInfoHasBilant)); }
    }

    public bool CuiInfoHasNoBilant
    {
        get => _cuiInfoHasNoBilant;
        set { _cuiInfoHasNoBilant = value; OnPropertyChanged(nameof(CuiInfoHasNoBilant)); }
    }
    /// <summary>
    /// The CUI detail fields only store and notify. Unlike the payment order fields, null is not
    /// turned into "" here.
    /// </summary>
    public string CuiInfoDenumire { get => _cuiInfoDenumire; set { _cuiInfoDenumire = value; OnPropertyChanged(nameof(CuiInfoDenumire)); } }
    public string CuiInfoNrRegCom { get => _cuiInfoNrRegCom; set { _cuiInfoNrRegCom = value; OnPropertyChanged(nameof(CuiInfoNrRegCom)); } }
    public string CuiInfoFormaJuridica { get => _cuiInfoFormaJuridica; set { _cuiInfoFormaJuridica = value; OnPropertyChanged(nameof(CuiInfoFormaJuridica)); } }
    public string CuiInfoFormaOrganizare { get => _cuiInfoFormaOrganizare; set { _cuiInfoFormaOrganizare = value; OnPropertyChanged(nameof(CuiInfoFormaOrganizare)); } }
    public string CuiInfoFormaProprietate { get => _cuiInfoFormaProprietate; set { _cuiInfoFormaProprietate = value; OnPropertyChanged(nameof(CuiInfoFormaProprietate)); } }
    public string CuiInfoCodCaen { get => _cuiInfoCodCaen; set { _cuiInfoCodCaen = value; OnPropertyChanged(nameof(CuiInfoCodCaen)); } }
    public string CuiInfoDenumireCaen { get => _cuiInfoDenumireCaen; set { _cuiInfoDenumireCaen = value; OnPropertyChanged(nameof(CuiInfoDenumireCaen)); } }
    public string CuiInfoAct { get => _cuiInfoAct; set { _cuiInfoAct = value; OnPropertyChanged(nameof(CuiInfoAct)); } }
    public string CuiInfoDataInregistrare { get => _cuiInfoDataInregistrare; set { _cuiInfoDataInregistrare = value; OnPropertyChanged(nameof(CuiInfoDataInregistrare)); } }
    public string CuiInfoStareInregistrare { get => _cuiInfoStareInregistrare; set { _cuiInfoStareInregistrare = value; OnPropertyChanged(nameof(CuiInfoStareInregistrare)); } }
    public string CuiInfoOrganFiscal { get => _cuiInfoOrganFiscal; set { _cuiInfoOrganFiscal = value; OnPropertyChanged(nameof(CuiInfoOrganFiscal)); } }
    public string CuiInfoAdresaFiscala { get => _cuiInfoAdresaFiscala; set { _cuiInfoAdresaFiscala = value; OnPropertyChanged(nameof(CuiInfoAdresaFiscala)); } }
    public string CuiInfoAdresaSediu { get => _cuiInfoAdresaSediu; set { _cuiInfoAdresaSediu = value; OnPropertyChanged(nameof(CuiInfoAdresaSediu)); } }
    public string CuiInfoTelefon { get => _cuiInfoTelefon; set { _cuiInfoTelefon = value; OnPropertyChanged(nameof(CuiInfoTelefon)); } }
    public string CuiInfoFax { get => _cuiInfoFax; set { _cuiInfoFax = value; OnPropertyChanged(nameof(CuiInfoFax)); } }
}
