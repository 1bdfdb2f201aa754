/*
 * Serves as a base for observable, serializable objects. SetField assigns a field and raises
 * PropertyChanged only when the new value differs by the default equality comparer. The expression
 * overloads turn a selector such as () => Name into the name "Name" via ExpressionAdapter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using InterfaceLibrary.Adapters;

namespace InterfaceLibrary.PropertyNotifications.Abstract
{
    /// <summary>
    /// Raises PropertyChanged when a field really changes; the event is not serialized.
    /// </summary>
    [Serializable()]
    public abstract class PropertyChangedClass : INotifyPropertyChanged
    {
        /// <summary>
        /// Subscribers are not written to a file, so after deserialization the event has no
        /// handlers until code subscribes again.
        /// </summary>
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> selectorExpression)
        {
            OnPropertyChanged(ExpressionAdapter.GetPropertyName(selectorExpression));
        }

        protected bool SetField<T>(ref T field, T value, Expression<Func<T>> selectorExpression)
        {
            return SetField(ref field, value, ExpressionAdapter.GetPropertyName(selectorExpression));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // A reference type without an Equals override compares by reference, so an equal but
            // new object still counts as a change. The returned bool tells callers whether
            // anything changed.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
