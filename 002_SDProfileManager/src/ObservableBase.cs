/*
 * Base for bindable classes: Set stores a property's new value and raises PropertyChanged with the
 * calling property's name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SDProfileManager
{
    public abstract class ObservableBase : INotifyPropertyChanged
    {        
        public void Set<TValue>(ref TValue field, TValue newValue, [CallerMemberName] string propertyName = "")
        {
            // A field still at its default always counts as changed, so setting false on a false
            // bool raises the event again.
            if (EqualityComparer<TValue>.Default.Equals(field, default(TValue)) || !field.Equals(newValue))
            {
                field = newValue;
                var handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
