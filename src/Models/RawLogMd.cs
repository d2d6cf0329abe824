/*
 * Holds a list of IMyEvent items together with an array of file paths, and raises PropertyChanged
 * when either property is reassigned. Adding events to the current list or changing array elements
 * raises nothing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using FDMon.Parsing;

namespace FDMon.Models
{
    public class RawLogMd : INotifyPropertyChanged
    {
        /// <summary>
        /// Unlike the event list, this is not set by the constructor, so FilePaths is null until it
        /// is assigned.
        /// </summary>
        private string[] _filePaths;
        private List<IMyEvent> _rawLogLines;

        public event PropertyChangedEventHandler PropertyChanged;

        public RawLogMd()
        {
            // Set through the setter while no handler is attached, so the list starts empty and no
            // event fires.
            RawLogLines = new List<IMyEvent>();
        }
        
        public List<IMyEvent> RawLogLines
        {
            get
            {
                return _rawLogLines;
            }
            set
            {
                _rawLogLines = value;
                OnPropertyChanged("RawLogLines");
            }
        }

        public string[] FilePaths
        {
            get
            {
                return _filePaths;
            }
            set
            {
                // The array is stored as given; later writes to its elements are not announced.
                _filePaths = value;
                OnPropertyChanged("FilePaths");
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


    }
}
