/*
 * Wraps the NoisiestTraceLinesViewModel list and raises PropertyChanged when that list is
 * reassigned. Item changes within the list are not announced, so a refresh needs a new assignment.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using FDMon.ViewModels;

namespace FDMon.Models
{
    public class NoisiestTraceLinesMd : INotifyPropertyChanged
    {
        private List<NoisiestTraceLinesViewModel> _noisiestTraceLines;

        public event PropertyChangedEventHandler PropertyChanged;

        public NoisiestTraceLinesMd()
        {
            // Going through the setter here raises nothing, because no handler can be subscribed
            // before construction ends.
            NoisiestTraceLines = new List<NoisiestTraceLinesViewModel>();
        }

        public List<NoisiestTraceLinesViewModel> NoisiestTraceLines
        {
            get
            {
                return _noisiestTraceLines;
            }
            set
            {
                // The list is stored by reference, so the caller and this model share the same
                // list afterwards.
                _noisiestTraceLines = value;
                OnPropertyChanged("NoisiestTraceLines");
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
