/*
 * Holds a progress value with its minimum and maximum, each starting at zero, and declares the
 * property-change event required by INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace Zaldato.Main.Windows
{
    public class RepairDllWindowViewModel : INotifyPropertyChanged
    {
        #region Constructor

        public RepairDllWindowViewModel()
        {
            
        }
        #endregion

        #region Class Members

        public event PropertyChangedEventHandler PropertyChanged;
        double valueProgress = 0;
        double minimum = 0;
        double maximum = 0;

        #endregion
    }
}
