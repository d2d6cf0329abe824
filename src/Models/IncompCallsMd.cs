/*
 * Wraps the IncompleteCallsViewModel list so bound views hear about it only when the list object
 * is reassigned.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using FDMon.ViewModels;

namespace FDMon.Models
{
    public class IncompCallsMd : INotifyPropertyChanged
    {
        private List<IncompleteCallsViewModel> _incompleteCalls;

        public event PropertyChangedEventHandler PropertyChanged;

        public IncompCallsMd()
        {
            // Starts with an empty list set through the setter; the event has no listeners yet, so
            // nothing fires.
            IncompleteCalls = new List<IncompleteCallsViewModel>();
        }

        public List<IncompleteCallsViewModel> IncompleteCalls
        {
            get
            {
                return _incompleteCalls;
            }
            set
            {
                // There is no null or equality check: null is stored as given, and a repeat
                // assignment still raises the event.
                _incompleteCalls = value;
                OnPropertyChanged("IncompleteCalls");
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
