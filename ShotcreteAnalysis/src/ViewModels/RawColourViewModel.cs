/*
 * Edits the raw-data display colour in a dialog. The constructor reads the provider's colour and
 * intensity mode into local fields; the RGB properties and mode commands change only those fields.
 * Ok writes them back to the provider, recolouring every point when single colour is chosen and
 * raw data is selected; cancel writes nothing.
 */
using DataModel.Monitoring;
using PointsLib;
using PointsLib.Rendering;
using PointsLib.Monitoring;
using Shotcrete;
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using UtilitiesLib;
using UtilitiesLib.Logs;
using UserInterfaceLibrary.MVVMComponents;

namespace Shotcrete_Analysis.ViewModels
{
   /// <summary>
   /// Viewmodel linked to the raw data colour selection window.
   /// </summary>
   public class RawColourViewModel : UserInterfaceLibrary.MVVMComponents.ViewModel
   {
      private const String s_LogSource = "RawColourVM";

      private ShotcreteDataProvider m_DataProvider;

      /// <summary>
      /// Color is a value type, so this field is a separate copy of the provider's colour that the
      /// byte setters change in place until Ok.
      /// </summary>
      private Color m_LocalColour;

      /// <summary>
      /// True means a single colour; false means points are shown by intensity.
      /// </summary>
      private Boolean m_IsSingleColour;

      #region Properties
      #region QueriedProperties

      /// <summary>
      /// Returns a copy of the edited colour.
      /// </summary>
      public Color LocalColour => m_LocalColour;

      public Boolean IsSingleColour
      {
         get => m_IsSingleColour;
         private set 
         { 
            m_IsSingleColour = value;
            notifyPropertyChanged(nameof(IsSingleColour));
         }
      }

      public Byte Red
      {
         get => m_LocalColour.R;
         set
         {
            // LocalColour is also notified so a bound preview redraws.
            m_LocalColour.R = value;
            notifyPropertyChanged(nameof(Red));
            notifyPropertyChanged(nameof(LocalColour));
         }
      }
      public Byte Blue
      {
         get => m_LocalColour.B;
         set
         {
            m_LocalColour.B = value;
            notifyPropertyChanged(nameof(Blue));
            notifyPropertyChanged(nameof(LocalColour));
         }
      }
      public Byte Green
      {
         get => m_LocalColour.G;
         set
         {
            m_LocalColour.G = value;
            notifyPropertyChanged(nameof(Green));
            notifyPropertyChanged(nameof(LocalColour));
         }
      }

      #endregion QueriedProperties
      #endregion Properties

      #region Commands
      public ICommand EnableSingleColourCommand => new GenericCommand(() => SetSingleColour(true));
      public ICommand DisableSingleColourCommand => new GenericCommand(() => SetSingleColour(false));
      public ICommand Complete => new GenericCommand<System.Windows.Window>(win => Ok(win));
      public ICommand Cancel => new GenericCommand<System.Windows.Window>(win => this.cancel(win));
      #endregion Commands

      #region Constructors

      public RawColourViewModel(ShotcreteDataProvider data_provider)
         :base(false)
      {
         // The provider is needed by every method, so null is rejected up front.
         if (data_provider == null)
         {
            throw new ArgumentNullException("data_provider");
         }

         m_DataProvider = data_provider;

         // The dialog starts in single-colour mode exactly when the provider is not displaying by
         // intensity.
         m_IsSingleColour = !data_provider.RawDataDisplaysUsingIntensity;
         m_LocalColour = m_DataProvider.RawColour;
         notifyPropertyChanged(nameof(LocalColour));
      }
      #endregion Constructors

      #region Methods
      private void SetSingleColour(Boolean value)
      {
         // Goes through the property so the mode change is notified; the constructor sets the
         // field directly.
         IsSingleColour = value;
      }

      private void Ok(System.Windows.Window window)
      {
         // The colour is baked into every point only when raw data is selected and shown in a
         // single colour; in intensity mode the points keep their intensity colours.
         if(m_IsSingleColour && m_DataProvider.SelectedRawData != null)
         {
            // Replaces the point source with a set in which every point's red, green and blue are
            // set to the chosen colour; no other point field is changed.
            m_DataProvider.PrimaryPointProvider.PointSource = m_DataProvider.PrimaryPointProvider.PointSource
                                                                 .Select(mp =>
                                                                 {
                                                                    mp.Red = LocalColour.R;
                                                                    mp.Green = LocalColour.G;
                                                                    mp.Blue = LocalColour.B;
                                                                    return mp;
                                                                 })
                                                                 .AsI3DPointSet();
         }

         // The colour is stored even in intensity mode, so it is kept for the next time single
         // colour is chosen.
         m_DataProvider.RawColour = LocalColour;
         // Mode is written back as the inverse of the single-colour flag, matching how the
         // constructor read it.
         m_DataProvider.RawDataDisplaysUsingIntensity = !m_IsSingleColour;

         if(m_IsSingleColour)
         {
            Logger.Log($"Closing window and saving. Colour selected: R:{Red} G:{Green} B:{Blue}.", source: s_LogSource);
         }
         else
         {
            Logger.Log($"Closing window and saving. Intensity selected", source: s_LogSource);
         }

         window.Close();
      }

      void cancel(System.Windows.Window window)
      {
         Logger.Log($"Closing window without saving.", source: s_LogSource);

         // The provider has not been changed, so closing discards the local colour and mode.
         window.Close();
      }
      #endregion Methods
   }
}
