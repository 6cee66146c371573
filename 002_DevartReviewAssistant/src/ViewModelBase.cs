/*
 * Base view model that raises PropertyChanged and can batch notifications. Each notification first
 * goes, when marked explicit, to a static PropertyExplicitlyChanged event shared by all view
 * models, and then, unless an update is open, to the instance PropertyChanged event. Between
 * BeginUpdate and EndUpdate instance notifications are held back and a pending flag is set;
 * EndUpdate then raises a single PropertyChanged with a null name. Dispose() and the finalizer
 * both route to the virtual Dispose(bool) for subclasses.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Devart.Common;

namespace Devart.ReviewAssistant
{
    /// <summary>
    /// Base class for all view models.
    /// </summary>
    [CLSCompliant(true)]
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        #region General members
        /// <summary>
        /// Nesting depth of BeginUpdate calls; instance notifications are held back while it is not
        /// zero.
        /// </summary>
        private int updateCount;
        private bool updatesPending;

        /// <summary>
        /// Static, so all view models in the process feed one event. Its sender argument is always
        /// null, and the view model and property name travel in the event arguments instead.
        /// </summary>
        private static ParamEventHandler<ViewModelBase, string> propertyExplicitlyChanged;
        public static event ParamEventHandler<ViewModelBase, string> PropertyExplicitlyChanged
        {
            add { propertyExplicitlyChanged = (ParamEventHandler<ViewModelBase, string>)Delegate.Combine(propertyExplicitlyChanged, value); }
            remove { propertyExplicitlyChanged = (ParamEventHandler<ViewModelBase, string>)Delegate.Remove(propertyExplicitlyChanged, value); }
        }

        private PropertyChangedEventHandler PropertyChangedInternal;
        #endregion

        #region Constructors

        protected ViewModelBase()
        {
        }
        #endregion

        #region Operations

        /// <summary>
        /// Calls are compiled only into DEBUG builds. A null or empty name passes the check,
        /// because it stands for all properties.
        /// </summary>
        [DebuggerStepThrough, Conditional("DEBUG")]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real, 
            // public, instance property on this object.
            if (!string.IsNullOrEmpty(propertyName) && GetType().GetProperty(propertyName) == null)
                throw new Exception(string.Format("Invalid property '{0}'.", propertyName));
        }

        /// <summary>
        /// Occurs when a property value is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { PropertyChangedInternal = (PropertyChangedEventHandler)Delegate.Combine(PropertyChangedInternal, value); }
            remove { PropertyChangedInternal = (PropertyChangedEventHandler)Delegate.Remove(PropertyChangedInternal, value); }
        }

        protected void OnPropertyChanged(string propertyName, bool explicitlyChanged)
        {
            PropertyChangedHandlerCore(propertyName, explicitlyChanged);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedHandlerCore(propertyName, true);
        }

        /// <summary>
        /// Raises the notice for the property the expression reads, e.g. () => IsDirty.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            PropertyChangedHandlerCore(((MemberExpression)property.Body).Member.Name, true);
        }
        /// <summary>
        /// Raises the first name as explicit and each other name as implicit, skipping any that
        /// equal the first. Example: ("Title", "Title", "Caption") notifies Title once as explicit
        /// and Caption as implicit, and both reach PropertyChanged.
        /// </summary>
        protected void OnPropertyChanged(string explicitlyChangedProperty, params string[] implicitlyChnagedProperties)
        {
            if (explicitlyChangedProperty != null)
                PropertyChangedHandlerCore(explicitlyChangedProperty, true);
            if (implicitlyChnagedProperties != null)
                foreach (string propertyName in implicitlyChnagedProperties)
                {
                    if(propertyName != explicitlyChangedProperty)
                        PropertyChangedHandlerCore(propertyName, false);
                }
        }

        /// <summary>
        /// Begins the update.
        /// </summary>
        protected void BeginUpdate()
        {
            updateCount++;
        }

        /// <summary>
        /// Ends the update and raises the event <see cref="PropertyChanged"/> wihout an argument if any prperty was changed.
        /// </summary>
        protected void EndUpdate()
        {
            // Every EndUpdate with a pending change raises a null-name notice, which also reaches
            // the static event as explicit. Example: after two BeginUpdate calls, the first
            // EndUpdate leaves the count at 1, so its notice is held back again and the flag stays
            // set; only the outer EndUpdate reaches PropertyChanged subscribers.
            updateCount--;
            if (updatesPending)
                OnPropertyChanged(null);
        }
        #endregion

        #region IDisposable Members

        ~ViewModelBase()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
        
        void PropertyChangedHandlerCore(string propertyName, bool explicitlyChanged)
        {
            if (explicitlyChanged && propertyExplicitlyChanged != null)
                propertyExplicitlyChanged(null, ParamEventArgs.From(this, propertyName));
            // Recomputed on every notice rather than accumulated: any notice raised while an
            // update is open sets it, and a notice raised at count zero clears it and goes out.
            updatesPending = updateCount != 0;
            if (!updatesPending && PropertyChangedInternal != null)
            {
                PropertyChangedInternal(this, new PropertyChangedEventArgs(propertyName));
            }
         }
        
        /// <summary>
        /// Passes true to Dispose(bool), then suppresses finalization so the finalizer's
        /// Dispose(false) call does not follow.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
