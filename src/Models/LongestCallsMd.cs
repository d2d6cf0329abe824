/*
 * Carries the LongestCallsViewModel list and raises PropertyChanged whenever the property is
 * assigned; adding items to the current list is not announced.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using FDMon.ViewModels;

namespace FDMon.Models
{
    public class LongestCallsMd : INotifyPropertyChanged
    {
        private List<LongestCallsViewModel> _longestCalls;

        public event PropertyChangedEventHandler PropertyChanged;

        public LongestCallsMd()
        {
            // An empty list is assigned through the setter, so the getter returns a list from the
            // start.
            LongestCalls = new List<LongestCallsViewModel>();
        }

        public List<LongestCallsViewModel> LongestCalls
        {
            get
            {
                return _longestCalls;
            }
            set
            {
                _longestCalls = value;
                OnPropertyChanged("LongestCalls");
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Virtual, so a subclass can add behaviour around notification; it is skipped when no
            // handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
