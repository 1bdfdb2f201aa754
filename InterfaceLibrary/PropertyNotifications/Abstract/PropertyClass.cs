/*
 * Adds a cancellable pre-change notice to the property-changed base class. Subclasses set fields
 * through SetChangingField, which announces the old and new value before anything is stored.
 */
using System;
using System.Linq.Expressions;
using InterfaceLibrary.PropertyNotifications.Interface;
using InterfaceLibrary.Collections.EventArguments;
using InterfaceLibrary.Collections.Handlers;

namespace InterfaceLibrary.PropertyNotifications.Abstract
{
    [Serializable()]
    public abstract class PropertyClass : PropertyChangedClass, IInformPropertyChanging
    {
        [field: NonSerialized()]
        public event ItemPropertyChangingEventHandler PropertyChanging;

        protected PropertyClass()
        {
        }

        protected void SetChangingField<T>(ref T field, T newValue, Expression<Func<T>> selectorExpression)
        {
            if (selectorExpression == null) throw new ArgumentNullException("selectorExpression");
            var memberExpression = selectorExpression.Body as MemberExpression;
            if (memberExpression == null) throw new ArgumentException("The body must be a member expression");

            ItemPropertyChangingEventHandler handler = PropertyChanging;
            // The event fires even when newValue equals the current value, because nothing
            // compares the two first.
            var args = new ItemPropertyChangingEventArgs(this, memberExpression.Member.Name, field, newValue);
            if (handler != null)
            {
                handler(this, args);
            }

            // If a handler set Cancel, the field keeps its value and SetField is never reached;
            // otherwise the inherited SetField takes over.
            if (!args.Cancel)
                SetField(ref field, newValue, selectorExpression);
        }
    }
}
