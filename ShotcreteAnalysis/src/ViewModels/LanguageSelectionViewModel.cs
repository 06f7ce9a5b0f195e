/*
 * Backs the language picker, which lists the selectable languages with the current one
 * preselected. Save with a different choice asks for confirmation, closes the window and then
 * calls the switch callback. Save with an unchanged choice, or Cancel, just closes the window.
 */
using System.Collections.ObjectModel;

using System;
using System.Windows;
using System.Windows.Input;

using UtilitiesLib;
using UtilitiesLib.Logs;
using UtilitiesLib.Extensions;
using Shotcrete_Analysis.Localisation;
using UserInterfaceLibrary.WindowServices;
using UserInterfaceLibrary.MVVMComponents;

namespace Shotcrete_Analysis.ViewModels
{
    public class LanguageSelectionViewModel : ViewModel
    {
        public ObservableCollection<LanguageDefinition> Languages { get; }
        /// <summary>
        /// A plain auto-property with no change notification, written by the binding and read in
        /// SaveAndClose.
        /// </summary>
        public LanguageDefinition SelectedLanguage { get; set; }
        private LanguageDefinition m_CurrentLanguage;
        private readonly string s_LogSource = nameof(LanguageSelectionViewModel);

        public ICommand CancelCommand => new GenericCommand<Window>(Close);
        public ICommand SaveCommand => new GenericCommand<Window>(SaveAndClose);

        private Action<LanguageDefinition> m_LanguageSwitchMethod;

        public LanguageSelectionViewModel(LanguageDefinition currentLanguage, LanguageDefinition[] selectableLanguages,
                                          Action<LanguageDefinition> languageSwitchMethod)
            : base(false)
        {
            Languages = selectableLanguages.ToObservableCollection();
            m_CurrentLanguage = currentLanguage;

            SelectedLanguage = m_CurrentLanguage;

            m_LanguageSwitchMethod = languageSwitchMethod;
        }

        private void SaveAndClose(Window win)
        {
            // Compared with the language current when the dialog was built.
            if (SelectedLanguage != m_CurrentLanguage)
            {
                bool answer = YesNoConfirmationDialogBox.Show(MessageStrings.CHANGE_LANGUAGE_CONFIRMATION_MESSAGE);
                // Answering No leaves the dialog open with the choice kept.
                if (!answer)
                {
                    Logger.Log("User clicked Save but clicked No on the confirmation dialog.", s_LogSource);
                    return;
                }

                Logger.Log($"User clicked Save. Switching language to {SelectedLanguage.Name}.", s_LogSource);

                // The window is closed before the switch callback runs, and either may be null,
                // which skips it.
                win?.Close();
                m_LanguageSwitchMethod?.Invoke(SelectedLanguage);
            }
            else
            {
                Logger.Log($"User clicked Save but language wasn't changed.", s_LogSource);
                win?.Close();
            }
        }

        private void Close(Window win)
        {
            Logger.Log("User clicked cancel.", s_LogSource);
            win?.Close();
        }
    }
}
