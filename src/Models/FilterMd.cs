/*
 * Keeps a list of filter strings and raises PropertyChanged when the list is replaced; adding
 * strings to the current list is not announced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FDMon.Models
{
    public class FilterMd : INotifyPropertyChanged
    {
        private List<String> _filterCollection;

        public event PropertyChangedEventHandler PropertyChanged;

        public FilterMd()
        {
            // Starts empty rather than null, and sets the field directly, so no event fires here.
            _filterCollection = new List<string>();
        }

        public List<String> FilterCollection
        {
            get
            {
                return _filterCollection;
            }
            set
            {
                // Any assignment, including null or the same list, raises the event.
                _filterCollection = value;
                OnPropertyChanged("FilterCollection");
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
