/*
 * Holds the LongestDriverCallsViewModel list and notifies subscribers each time the property is
 * assigned. Adding or removing entries in the list already handed out raises no event.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using FDMon.ViewModels;

namespace FDMon.Models
{
    public class LongestDriverCallsMd : INotifyPropertyChanged
    {
        private List<LongestDriverCallsViewModel> _longestDriverCalls;

        public event PropertyChangedEventHandler PropertyChanged;

        public LongestDriverCallsMd()
        {
            // Set through the setter with no listeners yet, so no event fires and readers never
            // see null at first.
            LongestDriverCalls = new List<LongestDriverCallsViewModel>();
        }

        public List<LongestDriverCallsViewModel> LongestDriverCalls
        {
            get
            {
                return _longestDriverCalls;
            }
            set
            {
                _longestDriverCalls = value;
                // Raised on every assignment, including null or the same list, with the name given
                // as a literal.
                OnPropertyChanged("LongestDriverCalls");
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
