// Stand-in for System.Windows.Interactivity (Blend SDK; neither it nor Microsoft.Xaml.Behaviors.Wpf is
// served by a registry): a behaviour attached to one element, and the Interaction.Behaviors attached
// collection through which XAML (or code) attaches behaviours to an element.
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Adds behaviour to the element it is attached to.
    /// </summary>
    public abstract class Behavior
    {
        /// <summary>
        /// The element the behaviour is attached to, or null.
        /// </summary>
        protected DependencyObject AssociatedObjectBase { get; private set; }

        internal void Attach(DependencyObject dependencyObject)
        {
            AssociatedObjectBase = dependencyObject;
            OnAttached();
        }

        internal void Detach()
        {
            if (AssociatedObjectBase == null)
                return;
            OnDetaching();
            AssociatedObjectBase = null;
        }

        /// <summary>
        /// Called once the behaviour is attached.
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called before the behaviour is detached.
        /// </summary>
        protected virtual void OnDetaching()
        {
        }
    }

    /// <summary>
    /// A behaviour for elements of type T.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject
        {
            get { return (T)AssociatedObjectBase; }
        }
    }

    /// <summary>
    /// The behaviours of one element; adding one attaches it, removing one detaches it.
    /// </summary>
    public sealed class BehaviorCollection : ObservableCollection<Behavior>
    {
        private readonly DependencyObject m_Owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            m_Owner = owner;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (Behavior behavior in e.OldItems)
                    behavior.Detach();
            if (e.NewItems != null)
                foreach (Behavior behavior in e.NewItems)
                    behavior.Attach(m_Owner);
            base.OnCollectionChanged(e);
        }

        protected override void ClearItems()
        {
            foreach (var behavior in this)
                behavior.Detach();
            base.ClearItems();
        }
    }

    /// <summary>
    /// Holds the Behaviors attached property.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The element's behaviours, created on first use.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
