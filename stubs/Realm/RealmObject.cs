// Stand-in for Realm (not served here): RealmObject, the base of the stored entities.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Realms
{
    public class RealmObject : INotifyPropertyChanged
    {
        internal RealmStore Store;

        internal bool Removed;

        /// <summary>True once the object has been added to a realm.</summary>
        public bool IsManaged => Store != null;

        /// <summary>False once a managed object has been removed from its realm.</summary>
        public bool IsValid => !Removed;

        /// <summary>The realm the object is stored in; null while it is not managed.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public Realm Realm => Store == null ? null : new Realm(Store, null);

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(propertyName);
        }

        internal void NotifyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }
    }
}
