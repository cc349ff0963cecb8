/*
 * Property setters call Set, which compares, stores and notifies in one step.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Balloons.ViewModels
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged when a Set changes a field.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The compiler fills propertyName with the calling property's name, and the event's sender
        /// is this object.
        /// </summary>
        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            return Set(this, ref field, value, propertyName);
        }

        /// <summary>
        /// The sender overload lets a caller raise the event in another object's name; equal
        /// values, by EqualityComparer&lt;T&gt;.Default, return false without notifying.
        /// </summary>
        protected bool Set<T>(object sender, ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            // The field is stored before the event, so handlers that read the property see the new
            // value.
            PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
