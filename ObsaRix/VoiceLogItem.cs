/*
 * Holds one voice log entry for WPF binding; only the two visibility properties notify bound views
 * when they change.
 */
using System.ComponentModel;
using System.Windows;

namespace ObsaRix
{
    public class VoiceLogItem : INotifyPropertyChanged
    {
        /// <summary>
        /// The enum default is Visible, so both regions show until a setter runs.
        /// </summary>
        private Visibility _bindVisibility;
        private Visibility _unbindVisibility;

        /// <summary>
        /// Raises no change notification, so later edits won't refresh a bound view.
        /// </summary>
        public string DisplayText { get; set; } = null!;

        public string Keyword { get; set; } = null!;
        /// <summary>
        /// 已绑定关键词区域可见性
        /// </summary>
        public Visibility BindVisibility
        {
            get => _bindVisibility;
            set
            {
                _bindVisibility = value;
                // Notifies on every assignment, even an unchanged value.
                OnPropertyChanged(nameof(BindVisibility));
            }
        }

        /// <summary>
        /// 未绑定关键词区域可见性
        /// </summary>
        public Visibility UnbindVisibility
        {
            get => _unbindVisibility;
            set
            {
                _unbindVisibility = value;
                OnPropertyChanged(nameof(UnbindVisibility));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Does nothing when no view has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
