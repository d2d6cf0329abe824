/*
 * Keeps the FreqProcessDriverCallsViewModel list behind a property that announces each
 * replacement. To get a refresh, callers must assign a list rather than edit the current one in
 * place.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using FDMon.ViewModels;

namespace FDMon.Models
{
    public class FreqProcDriverCallsMd : INotifyPropertyChanged
    {
        private List<FreqProcessDriverCallsViewModel> _frequentProcessDriverCalls;

        public event PropertyChangedEventHandler PropertyChanged;

        public FreqProcDriverCallsMd()
        {
            // The setter is used here, but with no handler attached the event call is skipped; the
            // list starts empty instead of null.
            FrequentProcessDriverCalls = new List<FreqProcessDriverCallsViewModel>();
        }

        public List<FreqProcessDriverCallsViewModel> FrequentProcessDriverCalls
        {
            get
            {
                return _frequentProcessDriverCalls;
            }
            set
            {
                _frequentProcessDriverCalls = value;
                // The name is passed as a literal, so renaming the property means changing this
                // string too.
                OnPropertyChanged("FrequentProcessDriverCalls");
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
