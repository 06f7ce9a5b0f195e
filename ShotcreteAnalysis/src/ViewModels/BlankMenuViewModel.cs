using DataModel.DataProviders;
using System;

namespace Shotcrete_Analysis.ViewModels
{
    /// <summary>
    /// Menu view model used when launching the application before any project is loaded.
    /// </summary>
    public class BlankMenuViewModel : MenuViewModel
    {
        /// <summary>
        /// Is a project loaded.
        /// False for blank data provider.
        /// </summary>
        public bool IsProjectLoaded => false;

        /// <summary>
        /// Create a blank menu view model.
        /// Set blank data provider, and set not to use project specific fields.
        /// </summary>
        /// <param name="dataprovider">Blank data provider to set up.</param>
        /// <exception cref="ArgumentNullException">Dataprovider must not be null.</exception>
        internal BlankMenuViewModel(BlankDataProvider dataprovider)
            : base(dataprovider)
        {
            // Checked after the base constructor has already received the provider, so a null
            // argument reaches the base before this guard runs.
            if (dataprovider == null) throw new ArgumentNullException(nameof(dataprovider));

            // These flags are cleared so that project-specific menu items stay hidden until a real
            // project replaces this view model.
            ShotcreteProjectLoaded = false;
            AnyProjectLoaded = false;
            AlignTabVisible = false;
        }
    }
}
