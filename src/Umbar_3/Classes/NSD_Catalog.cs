/*
 * Holds one catalog entry's service, route, catalog and component strings plus a title, and only
 * changes to the title are announced to bindings through PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Umbar_3.Classes
{
    public class NSD_Catalog : INotifyPropertyChanged
    {
        public string service { get; set; }
        public string route { get; set; }
        public string catalog { get; set; }
        public string component { get; set; }

        private string _title;

        public string title
        {
            get { return _title; }
            set
            {
                // Assigning the value already held raises no event.
                if (value != _title)
                {
                    _title = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, which here is "title".
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
