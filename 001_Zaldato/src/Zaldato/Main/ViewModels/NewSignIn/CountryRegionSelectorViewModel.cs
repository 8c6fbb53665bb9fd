/*
 * View model for picking a country or region. It keeps the full and filtered CountryCodeData
 * lists, the search text, a collection view and a selection-changed handler, and it closes its
 * view through RequestCloseCallback.
 */
using Imo.CommonHelper;
using Imo.CommonHelper.IMOResources;
using Imo.Dispatcher.Base;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Zaldato.Main.ViewModels.NewSignIn
{
    public class CountryRegionSelectorViewModel : BaseViewModel
    {
        private readonly ObservableCollection<CountryCodeData> allCountries;
        private readonly ObservableCollection<CountryCodeData> filteredCountries;
        private string searchText;
        private ICollectionView collectionView;
        private EventHandler onSelectedChanged;

        /// <summary>
        /// Called when the view model asks its view to close.
        /// </summary>
        public Action RequestCloseCallback { get; set; }
    }
}
