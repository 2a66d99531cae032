/*
 * OperationCardItem is a bindable card of the import/export pages: only IsVisible and CountText
 * can change after construction, and each raises PropertyChanged only when its value actually
 * differs, so bound controls refresh.
 */

namespace RENRENOR;

    public sealed class OperationCardItem : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Cards start shown because the constructor takes no visibility, so hiding a card means
        /// setting IsVisible afterwards.
        /// </summary>
        private bool _isVisible = true;
        private string _countText;

        public string Key { get; }
        public string Title { get; }
        public string Icon { get; }
        public string ButtonText { get; }
        public System.Windows.Input.ICommand Command { get; }
        public bool UseGreenAction { get; }

        /// <summary>Vizibilitatea cardului pentru Binding — se notifică schimbarea ca UI-ul să se reconstruiască.</summary>
        public bool IsVisible
        {
            get => _isVisible;
            // Assigning the current value again does nothing, so repeated refreshes with unchanged
            // state cause no rebinding.
            set { if (_isVisible != value) { _isVisible = value; OnPropertyChanged(); } }
        }

        /// <summary>Textul bulinei — actualizat dinamic cu contorul live.</summary>
        public string CountText
        {
            get => _countText;
            // String inequality compares contents, so setting "3" over "3" raises nothing, while
            // going from "3" to "4" notifies once.
            set { if (_countText != value) { _countText = value; OnPropertyChanged(); } }
        }

        public OperationCardItem(string key, string title, string icon,
                                 string countText, string buttonText,
                                 System.Windows.Input.ICommand command, bool useGreenAction)
        {
            Key = key; Title = title; Icon = icon;
            // The initial count goes straight into the backing field, so construction raises no
            // PropertyChanged.
            _countText = countText; ButtonText = buttonText;
            Command = command; UseGreenAction = useGreenAction;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, for example "CountText" from its
        /// setter, so setters pass no argument.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
