using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TalmeLia.Views.Maps.Timing
{
    /// <summary>
    /// One editable point of a map (RPM and value) for the point fields of the map editors, with
    /// the limits its fields accept. The power-valve editor uses it too, with the aperture as the
    /// value.
    /// </summary>
    public class TimingPointViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 1-based point number, as shown to the user.
        /// </summary>
        public int Id { get; }

        private decimal _rpm;
        private decimal _timing;
        private decimal _rpmMin = App.TIMINGMAP_RPM_EDIT_MIN;
        private decimal _rpmMax = App.TIMINGMAP_RPM_EDIT_MAX;
        private decimal _timingMin = App.TIMINGMAP_TIMING_EDIT_MIN;
        private decimal _timingMax = App.TIMINGMAP_TIMING_EDIT_MAX;

        public TimingPointViewModel(int id)
        {
            Id = id;
        }

        public decimal Rpm { get => _rpm; set => Set(ref _rpm, value); }
        public decimal Timing { get => _timing; set => Set(ref _timing, value); }
        public decimal RpmMin { get => _rpmMin; set => Set(ref _rpmMin, value); }
        public decimal RpmMax { get => _rpmMax; set => Set(ref _rpmMax, value); }
        public decimal TimingMin { get => _timingMin; private set => Set(ref _timingMin, value); }
        public decimal TimingMax { get => _timingMax; private set => Set(ref _timingMax, value); }

        /// <summary>
        /// The two limits may come in either order: the online editor passes the static angle
        /// first, which is the ceiling in normal mode and the floor in pulse-1 mode.
        /// </summary>
        public void SetTimingRange(decimal a, decimal b)
        {
            TimingMin = System.Math.Min(a, b);
            TimingMax = System.Math.Max(a, b);
        }

        public void SetValue(uint rpm, decimal timing)
        {
            Rpm = rpm;
            Timing = timing;
        }

        private void Set(ref decimal field, decimal value, [CallerMemberName] string name = null)
        {
            if (field == value)
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
