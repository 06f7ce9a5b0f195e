/*
 * Lets a user edit the three align target detection settings (minimum points per target and the
 * lower and upper intensity limits) as text fields, checking each value against its attribute
 * rules whenever it is set. The constructor fills the fields from the project's current settings,
 * and Reset refills them from a freshly built settings object. SaveAndClose parses the text back
 * into the project settings, saves the project and closes the window. The Save command is enabled
 * only while there are no validation errors, and Cancel closes the window without writing
 * anything.
 */
using Shotcrete.Settings;
using System.Windows;
using System.Windows.Input;
using Shotcrete;
using System.ComponentModel.DataAnnotations;
using Shotcrete_Analysis.Localisation;
using UserInterfaceLibrary.MVVMComponents;
using UtilitiesLib;

namespace Shotcrete_Analysis.ViewModels.AlignViewModels
{
    public class AlignTargetDetectionParametersViewModel : ValidationViewModel
    {
        /// <summary>
        /// The values are kept as raw text, so that invalid input can be held and reported as an
        /// error instead of being rejected outright.
        /// </summary>
        private string m_MinIntensity;
        private string m_MaxIntensity;
        private string m_NumberOfPoints;

        /// <summary>
        /// Read in the constructor and written only by SaveAndClose.
        /// </summary>
        private ShotcreteProject m_Project;

        #region Validation
        /// <summary>
        /// Minimum number of points to be defined as an 'object'
        /// Used to filter different objects when using the target detector
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(ErrorStrings.VALUE_IS_REQUIRED), ErrorMessageResourceType = typeof(ErrorStrings))]
        [IsInt(ErrorMessageResourceName = nameof(ErrorStrings.VALUE_MUST_BE_A_POSITIVE_INTEGER), ErrorMessageResourceType = typeof(ErrorStrings))]
        [GreaterThanProperty(nameof(MinNumberofPoints), false, ErrorMessageResourceName = nameof(ErrorStrings.VALUE_MUST_BE_GREATER_THAN_ZERO), ErrorMessageResourceType = typeof(ErrorStrings))]
        public string NumberOfPoints
        {
            get => m_NumberOfPoints;
            set
            {
                m_NumberOfPoints = value;
                ValidateProperty(value, nameof(NumberOfPoints));
                notifyPropertyChanged(nameof(NumberOfPoints));
            }
        }
        /// <summary>
        /// Comparison value named by the GreaterThanProperty attribute on NumberOfPoints; it is
        /// fixed at 1.
        /// </summary>
        private int MinNumberofPoints { get; } = 1;

        /// <summary>
        /// Minimum target intensity
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(ErrorStrings.VALUE_IS_REQUIRED), ErrorMessageResourceType = typeof(ErrorStrings))]
        [Range(0, 255, ErrorMessageResourceName = nameof(ErrorStrings.VALUE_MUST_BE_BETWEEN_ZERO_AND_255), ErrorMessageResourceType = typeof(ErrorStrings))]
        [IsInt(ErrorMessageResourceName = nameof(ErrorStrings.VALUE_MUST_BE_A_POSITIVE_INTEGER), ErrorMessageResourceType = typeof(ErrorStrings))]
        [LessThanProperty(nameof(MaxIntensity), false, ErrorMessageResourceName = nameof(ErrorStrings.VALUE_MUST_BE_LESS_THAN_MAXIMUM_INTENSITY), ErrorMessageResourceType = typeof(ErrorStrings))]
        public string MinIntensity
        {
            get => m_MinIntensity;
            set
            {
                m_MinIntensity = value;
                ValidateProperty(value, nameof(MinIntensity));
                // MinIntensity and MaxIntensity are checked against each other, so each change
                // must revalidate both. For example, with min "200" and max "100" both are
                // flagged; changing min to "50" clears the error on max only because of this line.
                ValidateProperty(MaxIntensity, nameof(MaxIntensity));
                notifyPropertyChanged(nameof(MinIntensity));
            }
        }

        /// <summary>
        /// Maximum target intensity
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(ErrorStrings.VALUE_IS_REQUIRED), ErrorMessageResourceType = typeof(ErrorStrings))]
        [Range(0, 255, ErrorMessageResourceName = nameof(ErrorStrings.VALUE_MUST_BE_BETWEEN_ZERO_AND_255), ErrorMessageResourceType = typeof(ErrorStrings))]
        [IsInt(ErrorMessageResourceName = nameof(ErrorStrings.VALUE_MUST_BE_A_POSITIVE_INTEGER), ErrorMessageResourceType = typeof(ErrorStrings))]
        [GreaterThanProperty(nameof(MinIntensity), false, ErrorMessageResourceName = nameof(ErrorStrings.VALUE_MUST_BE_GREATER_THAN_MINIMUM_INTENSITY), ErrorMessageResourceType = typeof(ErrorStrings))]
        public string MaxIntensity
        {
            get => m_MaxIntensity;
            set
            {
                m_MaxIntensity = value;
                ValidateProperty(value, nameof(MaxIntensity));
                // This mirrors the MinIntensity setter, so an error on MinIntensity is cleared
                // once a larger maximum is entered.
                ValidateProperty(MinIntensity, nameof(MinIntensity));
                notifyPropertyChanged(nameof(MaxIntensity));
            }
        }

        #endregion

        #region Ranges
        /// <summary>
        /// Maximum value on the intensity slider range
        /// </summary>
        public int MaxIntensityLimit { get; } = 255;

        /// <summary>
        /// Minimum intensity lower value
        /// </summary>
        public int MinIntensityLimit { get; } = 0;

        /// <summary>
        /// Frequency of intensity ticks to display on slider
        /// </summary>
        public int TickFrequency { get; } = 1;
        #endregion

        #region Commands
        /// <summary>
        /// Command to save the align target detection parameters and then close the window
        /// </summary>
        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// Command to reset the align target detection parameters to their initial form
        /// </summary>
        public ICommand ResetCommand { get; private set; }

        /// <summary>
        /// Command to close the window without saving the parameters
        /// </summary>
        public ICommand CancelCommand { get; private set; }
        #endregion

        #region Public Methods
        public AlignTargetDetectionParametersViewModel(ShotcreteProject project) : base(false)
        {
            m_Project = project;

            // Each value goes through its setter, so it is validated as it loads. While
            // MinIntensity is being set, MaxIntensity is still null and is flagged as required.
            // That error clears when MaxIntensity is set on the next line and both fields are
            // validated again.
            NumberOfPoints = project.Settings.Project.AlignMinimumNumberOfPixelsPerTarget.ToString();
            MinIntensity = project.Settings.Project.AlignTargetIntensityLowerLimit.ToString();
            MaxIntensity = project.Settings.Project.AlignTargetIntensityUpperLimit.ToString();

            CancelCommand = new GenericCommand<Window>(window => Close(window));
            // The HasErrors guard is what lets SaveAndClose parse the text without checking it
            // first.
            SaveCommand = new GenericCommand<Window>(window => SaveAndClose(window), window => !HasErrors);
            ResetCommand = new GenericCommand(Reset);
        }
        #endregion

        #region Private Methods
        private void Reset()
        {
            // The new settings object only supplies default values. The project's own settings
            // stay unchanged until Save is used. Going through the setters runs validation and
            // change notification just as a user edit would.
            var defaultParameters = new ShotcreteProjectSettings();
            NumberOfPoints = defaultParameters.Project.AlignMinimumNumberOfPixelsPerTarget.ToString();
            MinIntensity = defaultParameters.Project.AlignTargetIntensityLowerLimit.ToString();
            MaxIntensity = defaultParameters.Project.AlignTargetIntensityUpperLimit.ToString();
        }

        private void SaveAndClose(Window window)
        {
            // Parse throws on text that is not a number. byte.Parse accepts exactly 0 to 255, the
            // same range enforced by the Range attributes.
            m_Project.Settings.Project.AlignMinimumNumberOfPixelsPerTarget = int.Parse(NumberOfPoints);
            m_Project.Settings.Project.AlignTargetIntensityLowerLimit = byte.Parse(MinIntensity);
            m_Project.Settings.Project.AlignTargetIntensityUpperLimit = byte.Parse(MaxIntensity);
            // The settings are written to the project and saved before the window closes, so a
            // failed save leaves the window open.
            m_Project.Save();

            // With a null command parameter the values are still saved; only the close step is
            // skipped.
            window?.Close();
        }

        /// <summary>
        /// Edits made in the window are discarded because nothing is written to the project here.
        /// </summary>
        private void Close(Window window)
        {
            window?.Close();
        }
        #endregion

    }
}
