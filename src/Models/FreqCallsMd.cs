/*
 * Wraps a list of FreqCallsViewModel entries so a binding is told when the whole list is swapped;
 * edits made inside the list are not reported.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using FDMon.ViewModels;

namespace FDMon.Models
{
    public class FreqCallsMd : INotifyPropertyChanged
    {
        private List<FreqCallsViewModel> _frequentCalls;

        public event PropertyChangedEventHandler PropertyChanged;

        public FreqCallsMd()
        {
            // Assigned to the field, so the constructor raises no event and the getter returns a
            // list until null is assigned.
            _frequentCalls = new List<FreqCallsViewModel>();
        }
        public List<FreqCallsViewModel> FrequentCalls
        {
            get
            {
                return _frequentCalls;
            }
            set
            {
                // Replacing the list, even with the same reference, raises PropertyChanged with
                // the literal name.
                _frequentCalls = value;
                OnPropertyChanged("FrequentCalls");
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
