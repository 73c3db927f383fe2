/*
 * Describes one add-on function that can be installed for one product version. It holds server
 * metadata plus two user choices. Only Install and Remind raise PropertyChanged, so bound views
 * see changes to those two flags. The other properties are plain values set when the item is
 * built.
 */
using System.ComponentModel;

namespace rensaRen
{
    public class FunctionsInstallItem : INotifyPropertyChanged
    {
        private bool _install;
        private bool _remind;

        /// <summary>
        /// In FunctionsInstaller.DoInstall, a true value means the item is downloaded and
        /// installed. A false value means the item is only recorded in the settings file.
        /// </summary>
        public bool Install { get => _install;
            set
            {
                _install = value;
                OnPropertyChanged("Install");
            }
        }

        public string Name { get; set; }
        public string LocalName { get; set; }

        public string ProductFor { get; set; }

        public string AvailProductExternalVersion { get; set; }

        public System.Version Version { get; set; }

        public double Price { get; set; }

        public string Url { get; set; }

        public string VideoUrl { get; set; }

        public string Description { get; set; }

        public string AddInId { get; set; }

        public string AppFullClassName { get; set; }

        public string Author { get; set; }

        /// <summary>
        /// Copied into the Remind attribute of the settings entry when the item is recorded, which
        /// decides whether a later check offers it again.
        /// </summary>
        public bool Remind
        {
            get { return _remind; }
            set
            {
                _remind = value;
                OnPropertyChanged("Remind");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
