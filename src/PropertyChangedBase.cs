/*
 * Base for classes that raise INotifyPropertyChanged. Each SetProperty overload writes the backing
 * field by reference only when the value differs. It then raises PropertyChanged and the
 * OnPropertyChanged hook for the calling property, whose name the compiler supplies. Overloads
 * differ in how equality is decided and in which follow-up callback runs. Unchanged values raise
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WELBETOR.Plugins.Intergration
{
    class PropertyChangedBase : INotifyPropertyChanged
    {
        protected void SetProperty<T>(ref T fieldReference, T newValue,
            [CallerMemberName] string property = "", EqualityComparer<T> comparer = null)
        {
            // An explicitly passed blank name is rejected here instead of being silently dropped
            // by FirePropertyChanged.
            if(string.IsNullOrWhiteSpace(property)) throw new InvalidOperationException("parameter property cannot me empty");
            if (comparer == null) comparer = EqualityComparer<T>.Default;

            if (!comparer.Equals(fieldReference, newValue))
            {
                fieldReference = newValue;
                FirePropertyChanged(property);
            }
        }

        protected void SetProperty<T>(ref T fieldReference, T newValue, Predicate<(T oldValue, T newValue)> comparerCallback,
            [CallerMemberName] string property = "")
        {
            if (string.IsNullOrWhiteSpace(property)) throw new InvalidOperationException("parameter property cannot me empty");
            // The callback returns true when old and new values count as equal, and only false
            // triggers the write and notification. For example, (a, b) => Math.Abs(a - b) < 0.01
            // ignores a change from 1.000 to 1.005.
            if (comparerCallback((fieldReference, newValue)) == false)
            {
                fieldReference = newValue;
                FirePropertyChanged(property);
            }
        }

        protected void SetProperty<T>(ref T fieldReference, T newValue, Action callback,
            [CallerMemberName] string property = "", EqualityComparer<T> comparer = null)
        {
            if (string.IsNullOrWhiteSpace(property)) throw new InvalidOperationException("parameter property cannot me empty");
            if (comparer == null) comparer = EqualityComparer<T>.Default;

            if (!comparer.Equals(fieldReference, newValue))
            {
                fieldReference = newValue;
                FirePropertyChanged(property);
                // The callback runs after listeners have been notified, so it reads the updated
                // field.
                callback();
            }
        }

        protected void SetProperty<T>(ref T fieldReference, T newValue, Action<object> callback,
            [CallerMemberName] string property = "", EqualityComparer<T> comparer = null)
        {
            if (string.IsNullOrWhiteSpace(property)) throw new InvalidOperationException("parameter property cannot me empty");
            if (comparer == null) comparer = EqualityComparer<T>.Default;

            if (!comparer.Equals(fieldReference, newValue))
            {
                // The previous value is captured before overwriting so the callback receives it.
                var oldValue = fieldReference;
                fieldReference = newValue;
                FirePropertyChanged(property);
                callback(oldValue);
            }
        }

        protected void FirePropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (string.IsNullOrWhiteSpace(propertyName)) return;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            OnPropertyChanged(propertyName);
        }
        protected virtual void OnPropertyChanged(string property)
        {

        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
