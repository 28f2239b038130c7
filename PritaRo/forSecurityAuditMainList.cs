using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace PritaRo
{
    /// <summary>
    /// Only the four properties raise PropertyChanged; the public fields never notify bound views.
    /// </summary>
    public class forSecurityAuditMainList : INotifyPropertyChanged
    {
        string _title, _status;
        Color _color;
        double _opacityVal = 1;
        public string description, vulnerability, red, yellow, green, grey;

        public string title { get => _title; set => Set(ref _title, value); }
        public string status { get => _status; set => Set(ref _status, value); }
        public Color color { get => _color; set => Set(ref _color, value); }
        public double opacityVal { get => _opacityVal; set => Set(ref _opacityVal, value); }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event on every set, even when the value is unchanged.
        /// </summary>
        void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
