/*
 * One row of the backup list: a company, the key its archives are named by, and what the last scan
 * found for it (newest local archive, last cloud upload, last verification). BackupService fills
 * the fields on each scan or refresh; every setter raises PropertyChanged so the bound grid updates.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RENRENOR.Core;

namespace RENRENOR.Infrastructure.Backup;

public sealed class CompanyBackupInfo : INotifyPropertyChanged
{
    private bool _isChecked;
    private string? _codFiscal;
    private bool _hasBackup;
    private DateTime? _lastBackupAt;
    private string? _lastBackupFilePath;
    private long _lastBackupSizeBytes;
    private bool _hasCloudBackup;
    private DateTime? _lastCloudBackupAt;
    private BackupTestIndex.Entry? _verifyEntry;

    public CompanyBackupInfo(SagaCompany company, string companyKey)
    {
        Company = company;
        CompanyKey = companyKey;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public SagaCompany Company { get; }

    /// <summary>Sanitized key from BackupService.GetCompanyKey; prefix of the archive names.</summary>
    public string CompanyKey { get; }

    public bool IsChecked { get => _isChecked; set => Set(ref _isChecked, value); }
    public string? CodFiscal { get => _codFiscal; set => Set(ref _codFiscal, value); }
    public bool HasBackup { get => _hasBackup; set => Set(ref _hasBackup, value); }

    /// <summary>Local time taken from the newest archive's file name, not from its file dates.</summary>
    public DateTime? LastBackupAt { get => _lastBackupAt; set => Set(ref _lastBackupAt, value); }
    public string? LastBackupFilePath { get => _lastBackupFilePath; set => Set(ref _lastBackupFilePath, value); }

    /// <summary>0 when there is no archive or its size could not be read.</summary>
    public long LastBackupSizeBytes { get => _lastBackupSizeBytes; set => Set(ref _lastBackupSizeBytes, value); }
    public bool HasCloudBackup { get => _hasCloudBackup; set => Set(ref _hasCloudBackup, value); }
    public DateTime? LastCloudBackupAt { get => _lastCloudBackupAt; set => Set(ref _lastCloudBackupAt, value); }

    /// <summary>Last verification result for this key; null when the archive was never tested.</summary>
    public BackupTestIndex.Entry? VerifyEntry { get => _verifyEntry; private set => Set(ref _verifyEntry, value); }

    /// <summary>A null entry clears a result left from an earlier scan.</summary>
    public void ApplyVerifyIndex(BackupTestIndex.Entry? entry) => VerifyEntry = entry;

    private void Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        if (Equals(field, value))
        {
            return;
        }

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
