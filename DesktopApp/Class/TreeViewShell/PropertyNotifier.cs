/*
 * Abstract base that lets derived classes raise INotifyPropertyChanged notifications, which a
 * protected flag can suppress; subscribers are kept out of binary serialization and the flag out
 * of XML serialization.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DesktopApp.Class.TreeViewShell {

    [Serializable]
    public abstract class PropertyNotifier : INotifyPropertyChanged 
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler? PropertyChanged;

        public PropertyNotifier()
        {
            // Notifications start enabled, so a derived class stays silent only after it sets this
            // flag to false.
            AllowRaiseEvent = true;
        }

        [XmlIgnore]
        protected bool AllowRaiseEvent { get; set; }

        protected void OnPropertyChanged(string propertyName)
        {
            // Raises nothing while suppressed or when no handler is attached.
            if (AllowRaiseEvent && PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
