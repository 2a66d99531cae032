namespace RENRENOR
{
    /// <summary>
    /// Dashboard card model. Only CountText can change after construction, so it is the only
    /// property that raises PropertyChanged; bindings to the other properties read them once.
    /// </summary>
    public sealed class OperationCardItem : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        
        public string Key { get; }
        public string Title { get; }
        public string Icon { get; }
        
        private string _countText;
        public string CountText
        {
            get => _countText;
            set
            {
                // Raising only on an actual change keeps repeated refreshes with the same text
                // from re-notifying the screen. The comparison is ordinal string equality.
                if (_countText != value)
                {
                    _countText = value;
                    OnPropertyChanged();
                }
            }
        }

        public string ButtonText { get; }
        public System.Windows.Input.ICommand Command { get; }
        public bool UseGreenAction { get; }

        public OperationCardItem(string key, string title, string icon, string countText, 
            string buttonText, System.Windows.Input.ICommand command, bool useGreenAction)
        {
            Key = key;
            Title = title;
            Icon = icon;
            // Assigns the field directly so construction raises no PropertyChanged before any
            // handler is attached.
            _countText = countText;
            ButtonText = buttonText;
            Command = command;
            UseGreenAction = useGreenAction;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the CountText setter passes
        /// "CountText" without a literal.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    public sealed class ArticolRow
    {
        /// <summary>
        /// Text columns default to "" so a row with unset text never shows null.
        /// </summary>
        public string COD { get; set; } = "";
        public string DENUMIRE { get; set; } = "";
        public string UM { get; set; } = "";
        public decimal TVA { get; set; }
        public decimal STOC { get; set; }
        public decimal PRET_VANZ { get; set; }
        public decimal PRET_V_TVA { get; set; }
        public string DEN_TIP { get; set; } = "";
        public string TIP { get; set; } = "";
    }
}
