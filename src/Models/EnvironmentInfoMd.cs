/*
 * Holds five lists of diagnostic view models for one environment and tells bound listeners when a
 * whole list is replaced. Each list starts empty, so readers get a list rather than null until a
 * caller assigns null. Only assigning a property raises an event; adding items to a list already
 * returned raises nothing, so a caller wanting a refresh must set the property again.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using FDMon.ViewModels;

namespace FDMon.Models
{
    public class EnvironmentInfoMd : INotifyPropertyChanged
    {
        /// <summary>
        /// RegKeys and UserInfo share the element type TraceDiagnosticViewModel, so the compiler
        /// cannot catch one list being stored in the other property.
        /// </summary>
        private List<TraceDiagnosticViewModel> _regKeys;
        private List<QueueDiagnosticViewModel> _queues;
        private List<TraceDiagnosticViewModel> _userInfo;
        private List<EndpointDetailsViewModel> _loggingInfo;
        private List<LogFileDetailsViewModel> _logFileDetails;

        public event PropertyChangedEventHandler PropertyChanged;

        public EnvironmentInfoMd()
        {
            // Fields are set directly rather than through the setters, so construction raises no
            // PropertyChanged event.
            _regKeys = new List<TraceDiagnosticViewModel>();
            _queues = new List<QueueDiagnosticViewModel>();
            _userInfo = new List<TraceDiagnosticViewModel>();
            _loggingInfo = new List<EndpointDetailsViewModel>();
            _logFileDetails = new List<LogFileDetailsViewModel>();
        }

        public List<TraceDiagnosticViewModel> RegKeys
        {
            get
            {
                return _regKeys;
            }
            set
            {
                // There is no equality check, so assigning the same list again still raises the
                // event; this is how a refresh can be forced after editing items in place.
                _regKeys = value;
                OnPropertyChanged("RegKeys");
            }
        }

        public List<QueueDiagnosticViewModel> Queues
        {
            get
            {
                return _queues;
            }
            set
            {
                _queues = value;
                OnPropertyChanged("Queues");
            }
        }

        public List<TraceDiagnosticViewModel> UserInfo
        {
            get
            {
                return _userInfo;
            }
            set
            {
                _userInfo = value;
                OnPropertyChanged("UserInfo");
            }
        }

        public List<EndpointDetailsViewModel> LoggingInfo
        {
            get
            {
                return _loggingInfo;
            }
            set
            {
                _loggingInfo = value;
                OnPropertyChanged("LoggingInfo");
            }
        }

        public List<LogFileDetailsViewModel> LogFileDetails
        {
            get
            {
                return _logFileDetails;
            }
            set
            {
                _logFileDetails = value;
                OnPropertyChanged("LogFileDetails");
            }
        }
        
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call skips raising when nothing is subscribed. The setters pass
            // their names explicitly, so the CallerMemberName default only applies to callers that
            // omit the argument.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
