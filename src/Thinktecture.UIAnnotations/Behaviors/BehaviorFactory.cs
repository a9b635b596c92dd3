/*
 * Attached properties that let markup add or detach interactivity behaviors by type name. When
 * BehaviorTypeName is set, the type is resolved with Type.GetType, an instance is created and
 * added to the element's behavior collection. When DetachBehaviorTypeName is set, the element
 * waits for its Loaded event and then detaches every behavior of exactly that type. A static
 * instance supplies the Loaded handler, so the same delegate can be added and removed.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;

namespace Thinktecture.UIAnnotations.Behaviors
{
    public class BehaviorFactory : DependencyObject
    {
        /// <summary>
        /// Created once in the static constructor and used only as the target of the Loaded
        /// handler.
        /// </summary>
        private static BehaviorFactory _current;

        /// <summary>
        /// The default is an empty string, so no behavior is created until a type name is set.
        /// </summary>
        public static readonly DependencyProperty BehaviorTypeNameProperty =
           DependencyProperty.RegisterAttached("BehaviorTypeName",
                                               typeof(string),
                                               typeof(BehaviorFactory),
                                               new PropertyMetadata("", new PropertyChangedCallback(OnBehaviorTypeNamePropertyChanged)));

        public static readonly DependencyProperty DetachBehaviorTypeNameProperty =
           DependencyProperty.RegisterAttached("DetachBehaviorTypeName",
                                               typeof(string),
                                               typeof(BehaviorFactory),
                                               new PropertyMetadata("", new PropertyChangedCallback(OnDetachBehaviorTypeNamePropertyChanged)));

        static BehaviorFactory()
        {
            _current = new BehaviorFactory();
        }

        public static string GetBehaviorTypeName(UIElement element)
        {
            return (string)element.GetValue(BehaviorTypeNameProperty);
        }

        public static void SetBehaviorTypeName(UIElement element, string value)
        {
            element.SetValue(BehaviorTypeNameProperty, value);
        }


        /// <summary>
        /// Each non-empty value adds one more behavior; the one added for an earlier value stays.
        /// Type.GetType needs an assembly-qualified name unless the type is in the calling assembly
        /// or mscorlib. Any failure, including an unknown type, surfaces as an ArgumentException
        /// that wraps the cause.
        /// </summary>
        private static void OnBehaviorTypeNamePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null &&
                !string.IsNullOrEmpty(e.NewValue.ToString()))
            {
                try
                {
                    Type type = Type.GetType(e.NewValue.ToString());
                    if (type == null)
                        throw new ArgumentException(string.Format("Can't create behavior type \"{0}\"!", e.NewValue.ToString()));

                    var behavior = Activator.CreateInstance(type) as Behavior;
                    Interaction.GetBehaviors(sender).Add(behavior);
                }
                catch (Exception ex)
                {
                    throw new ArgumentException(string.Format("Can't create behavior \"{0}\"!", e.NewValue.ToString()), ex);
                }
            }
        }

        public static string GetDetachBehaviorTypeName(UIElement element)
        {
            return (string)element.GetValue(DetachBehaviorTypeNameProperty);
        }

        public static void SetDetachBehaviorTypeName(UIElement element, string value)
        {
            element.SetValue(DetachBehaviorTypeNameProperty, value);
        }


        /// <summary>
        /// The name is not used here; the Loaded handler reads the value that is current when the
        /// element loads.
        /// </summary>
        private static void OnDetachBehaviorTypeNamePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as FrameworkElement).Loaded += _current.OnElementLoaded;
        }

        private void OnElementLoaded(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            // Removed at once, so each subscription detaches behaviors once.
            element.Loaded -= _current.OnElementLoaded;

            var detachBehaviorTypeName = element.GetValue(DetachBehaviorTypeNameProperty) as string;

            if (string.IsNullOrEmpty(detachBehaviorTypeName))
                return;

            try
            {
                Type detachType = Type.GetType(detachBehaviorTypeName);
                if (detachType == null)
                    throw new ArgumentException(string.Format("Can't find behavior type \"{0}\"!", detachBehaviorTypeName));

                var behaviorCollection = Interaction.GetBehaviors(element);
                foreach (var behavior in behaviorCollection)
                {
                    // Exact type match: behaviors of derived types stay attached, and detached
                    // behaviors stay in the collection.
                    if (behavior.GetType().Equals(detachType))
                    {
                        behavior.Detach();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(string.Format("Can't find behavior \"{0}\"!", detachBehaviorTypeName), ex);
            }
        }
    }
}
