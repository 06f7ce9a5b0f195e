using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using PointsLib.ColourMaps;
using PointsLib.Rendering;
using UserInterfaceLibrary.MVVMComponents;
using UtilitiesLib;

namespace UserInterfaceLibrary.ColourMaps.Controls
{
    /// <summary>
    /// Sets up a colour map: its type, its limits (typed, or taken from a named range preset), its
    /// required thickness (the midpoint: setting it moves both limits) and its neutral zone. The range
    /// presets can be added to and removed from.
    /// </summary>
    public class SelectConfigurableColourMapViewModel : ViewModel
    {
        private ColourMap m_ColourMap;
        private ColourMapRangePreset m_SelectedPreset;

        /// <param name="canChangeType">Whether the user may pick another type of map.</param>
        /// <param name="canChangePresets">Whether the user may add and remove range presets.</param>
        /// <param name="limitsReadOnly">Whether the limits and required thickness are shown only.</param>
        /// <param name="neutralZoneReadOnly">Whether the neutral zone is shown only.</param>
        public SelectConfigurableColourMapViewModel(ColourMap colourMap, IEnumerable<ColourMapRangePreset> rangePresets,
            bool canChangeType, bool canChangePresets, bool limitsReadOnly, bool neutralZoneReadOnly) : base(false)
        {
            // The map is set up on a copy, so a window that is cancelled leaves the given map as it was.
            m_ColourMap = Copy(colourMap ?? throw new ArgumentNullException(nameof(colourMap)), colourMap.Type);
            ColourRange = new ObservableCollection<ColourMapRangePreset>(rangePresets ?? new ColourMapRangePreset[0]);
            CanChangeType = canChangeType;
            CanChangePresets = canChangePresets;
            LimitsReadOnly = limitsReadOnly;
            NeutralZoneReadOnly = neutralZoneReadOnly;
            AddPresetCommand = new GenericCommand(AddPreset, _ => CanChangePresets && !string.IsNullOrWhiteSpace(PresetName));
            RemovePresetCommand = new GenericCommand(RemovePreset, _ => CanChangePresets && SelectedPreset != null);
        }

        public bool CanChangeType { get; }
        public bool CanChangePresets { get; }
        public bool LimitsReadOnly { get; }
        public bool NeutralZoneReadOnly { get; }

        /// <summary>
        /// The map as set up so far.
        /// </summary>
        public ColourMap ChangeColourMap => m_ColourMap;

        /// <summary>
        /// The range presets, with the user's additions and removals.
        /// </summary>
        public ObservableCollection<ColourMapRangePreset> ColourRange { get; }

        public IEnumerable<ColourMapType> ColourMapTypes => (ColourMapType[])Enum.GetValues(typeof(ColourMapType));

        /// <summary>
        /// Picking another type makes a new map of that type with the same limits and neutral zone.
        /// </summary>
        public ColourMapType SelectedType
        {
            get => m_ColourMap.Type;
            set
            {
                m_ColourMap = Copy(m_ColourMap, value);
                NotifyMapChanged();
            }
        }

        public double Minimum
        {
            get => m_ColourMap.Minimum;
            set => SetLimits(value, Maximum);
        }

        public double Maximum
        {
            get => m_ColourMap.Maximum;
            set => SetLimits(Minimum, value);
        }

        /// <summary>
        /// The midpoint of the limits; setting it moves both limits, keeping their span.
        /// </summary>
        public double RequiredThickness
        {
            get => m_ColourMap.Midpoint;
            set
            {
                double halfSpan = (Maximum - Minimum) / 2;
                SetLimits(value - halfSpan, value + halfSpan);
            }
        }

        public bool HasNeutralZone => m_ColourMap.HasNeutralZone;

        public double NeutralZone
        {
            get => m_ColourMap.NeutralZone;
            set
            {
                m_ColourMap.SetNeutralZone(value);
                notifyPropertyChanged(nameof(NeutralZone));
            }
        }

        /// <summary>
        /// Picking a preset sets the limits to its own.
        /// </summary>
        public ColourMapRangePreset SelectedPreset
        {
            get => m_SelectedPreset;
            set
            {
                m_SelectedPreset = value;
                notifyPropertyChanged(nameof(SelectedPreset));
                if (value != null)
                {
                    SetLimits(value.Minimum, value.Maximum);
                }
            }
        }

        /// <summary>
        /// The name under which AddPresetCommand keeps the current limits.
        /// </summary>
        public string PresetName { get; set; }

        public ICommand AddPresetCommand { get; }
        public ICommand RemovePresetCommand { get; }

        private void AddPreset()
        {
            var preset = new ColourMapRangePreset(PresetName.Trim(), Minimum, Maximum);
            ColourRange.Add(preset);
            SelectedPreset = preset;
        }

        private void RemovePreset()
        {
            ColourRange.Remove(SelectedPreset);
            SelectedPreset = null;
        }

        private static ColourMap Copy(ColourMap colourMap, ColourMapType type)
        {
            var map = ColourMapFactory.CreateColourMap(type);
            map.ChangeLimits(colourMap.Minimum, colourMap.Maximum);
            map.SetNeutralZone(colourMap.NeutralZone);
            return map;
        }

        private void SetLimits(double minimum, double maximum)
        {
            m_ColourMap.ChangeLimits(minimum, maximum);
            NotifyMapChanged();
        }

        private void NotifyMapChanged()
        {
            foreach (var name in new[] { nameof(SelectedType), nameof(Minimum), nameof(Maximum), nameof(RequiredThickness), nameof(HasNeutralZone), nameof(NeutralZone), nameof(ChangeColourMap) })
            {
                notifyPropertyChanged(name);
            }
        }
    }
}
