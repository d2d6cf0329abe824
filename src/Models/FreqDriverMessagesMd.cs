/*
 * Holds the list of FreqDriverMessagesViewModel entries and reports replacement of that list to
 * subscribers; changes to items inside the list raise nothing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using FDMon.ViewModels;

namespace FDMon.Models
{
    public class FreqDriverMessagesMd : INotifyPropertyChanged
    {
        private List<FreqDriverMessagesViewModel> _frequentDriverMessages;

        public event PropertyChangedEventHandler PropertyChanged;

        public FreqDriverMessagesMd()
        {
            // This goes through the setter, which calls OnPropertyChanged, but no handler can be
            // attached yet during construction, so nothing is raised.
            FrequentDriverMessages = new List<FreqDriverMessagesViewModel>();
        }

        public List<FreqDriverMessagesViewModel> FrequentDriverMessages
        {
            get
            {
                return _frequentDriverMessages;
            }
            set
            {
                _frequentDriverMessages = value;
                OnPropertyChanged("FrequentDriverMessages");
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Passes this model as the sender, so a handler shared by several instances can tell
            // which one changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
