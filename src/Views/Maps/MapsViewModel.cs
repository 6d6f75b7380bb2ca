using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TalmeLia.Views.Maps
{
    /// <summary>
    /// The maps a map editor can open, and the one selected. Only a change of the selection raises
    /// PropertyChanged; the editors treat every PropertyChanged as a new selection.
    /// </summary>
    public class MapsViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<SelectableMapItem> SelectableMaps { get; } = new ObservableCollection<SelectableMapItem>();

        private SelectableMapItem _selectedMapItem;
        private SelectableMapItem _previousMapItem;

        /// <summary>
        /// Setting it always raises PropertyChanged, even with the same item, so an editor can
        /// reopen the map it shows.
        /// </summary>
        public SelectableMapItem SelectedMapItem
        {
            get => _selectedMapItem;
            set
            {
                _previousMapItem = _selectedMapItem;
                _selectedMapItem = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedMapItem)));
            }
        }

        /// <summary>
        /// True while CancelSelection puts the previous item back, so handlers ignore that change.
        /// </summary>
        public bool SkipNextChange { get; set; }

        /// <summary>
        /// Puts back the item selected before the last change.
        /// </summary>
        public void CancelSelection()
        {
            SkipNextChange = true;
            try
            {
                _selectedMapItem = _previousMapItem;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedMapItem)));
            }
            finally
            {
                SkipNextChange = false;
            }
        }
    }

    /// <summary>
    /// One entry of the map list; the combo shows ToString().
    /// </summary>
    public class SelectableMapItem
    {
        public long MapId { get; }

        public SelectableMapItem(long mapId)
        {
            MapId = mapId;
        }

        public override string ToString()
        {
            return string.Format(l18n.Resources.MapId, MapId);
        }
    }
}
