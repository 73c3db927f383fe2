/*
 * Holds one installable function entry: descriptive properties plus two flags that raise
 * PropertyChanged for bound views. Setting Install only notifies, while setting Remind also stores
 * the entry through RegistryData.SaveFunctionData, using the file that
 * FunctionsInstaller.FindFunctionFile reports for this item.
 */
using System;
using System.ComponentModel;
using Version = System.Version;

// ReSharper disable once CheckNamespace
namespace rensaRen.Updaters
{
    public class FunctionsInstallItem : INotifyPropertyChanged
    {
        private bool _install;
        private bool _remind;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Install
        {
            get { return _install; }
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

        public Version Version { get; set; }

        public double Price { get; set; }

        public string Url { get; set; }
        public string AddInId { get; set; }
        public string AppFullClassName { get; set; }
        public string UrlNew { get; set; }
        public string Description { get; set; }
        public string Author { get; set; }

        public bool Remind
        {
            get { return _remind; }
            set
            {
                _remind = value;
                OnPropertyChanged("Remind");

                // Runs on every assignment, even when the value is unchanged, and after listeners
                // are notified. The second argument is always "True", and the last is
                // Version.ToString(), so Version must be set before Remind or this line throws
                // NullReferenceException.
                RegistryData.SaveFunctionData(Name, (true).ToString(), ProductFor, AvailProductExternalVersion, FunctionsInstaller.FindFunctionFile(this), value.ToString(), Version.ToString());
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so the notification is skipped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
