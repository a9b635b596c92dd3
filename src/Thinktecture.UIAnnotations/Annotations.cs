/*
 * Provides attached properties that decorate WPF elements with adorners and that copy
 * data-annotation attributes from bound source members onto controls. Most property-changed
 * handlers call GetOrCreateAdorner to fetch or create one adorner of a given type for the element,
 * and then either configure that adorner or dispose it. The adorners sit in a static cache keyed
 * by weak references to their elements. They are added to the element's AdornerLayer once the
 * element is loaded, and they leave the cache when that layer raises Disposing or when they are
 * collected. ApplyDataAnnotations and DescriptionDisplayControl wait for a container's Loaded
 * event and then walk its visual tree: the first reads Editable, Required, StringLength and
 * DisplayFormat attributes for each bound property, and the second hooks focus events so that a
 * Display description is shown in a chosen element.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;

namespace Thinktecture.UIAnnotations
{
    /// <summary>
    /// Static members hold the adorner cache. The instance fields belong to the one instance
    /// returned by Current, whose methods serve as event handlers, so a handler added in one place
    /// can be removed in another.
    /// </summary>
    public class Annotations : DependencyObject
    {
        /// <summary>
        /// Created on the first read of Current and kept from then on.
        /// </summary>
        private static Annotations _current;
        /// <summary>
        /// Maps a weak reference to an adorned element to that element's AdornerInfo list, and each
        /// AdornerInfo holds its adorner weakly, so the cache itself keeps nothing alive. Keys are
        /// distinct WeakReference objects, so lookup compares each key's Target with the element in
        /// GetAdornedElementFromCache rather than using the dictionary's own key lookup.
        /// </summary>
        private static Dictionary<WeakReference, List<AdornerInfo>> _adorners = new Dictionary<WeakReference, List<AdornerInfo>>();

        /// <summary>
        /// Containers whose DescriptionDisplayControl was set and that have been loaded;
        /// SetDescriptionDefaultText walks all of them. The field is set to null once the last
        /// container is removed and is created again on the next load.
        /// </summary>
        private List<FrameworkElement> _descriptionTargets;
        /// <summary>
        /// For each container, weak references to the descendant controls whose GotFocus and
        /// LostFocus were hooked, so the handlers can be removed later and a focused control can be
        /// traced back to its container.
        /// </summary>
        private Dictionary<FrameworkElement, List<WeakReference>> _descriptionControls;

        /// <summary>
        /// Runs when an adorner layer is disposing. Drops every cached adorner that was collected
        /// or whose _layer is the given layer, then drops element entries that are dead or have an
        /// empty list.
        /// </summary>
        private static void DisposeAdorners(AdornerLayer layer)
        {
            // Keys are gathered here and removed after the loop, because a Dictionary cannot be
            // changed while its Keys are being enumerated.
            var removeKeys = new List<WeakReference>();
            List<AdornerInfo> disposedAdorners;
            foreach (WeakReference key in _adorners.Keys)
            {
                if (!key.IsAlive)
                {
                    System.Diagnostics.Debug.WriteLine("DisposeAdorners: Remove AdornedElement: " + key.GetType().Name);
                    removeKeys.Add(key);
                }
                else
                {
                    var adorners = _adorners[key];
                    disposedAdorners = new List<AdornerInfo>();
                    foreach (AdornerInfo ai in adorners)
                    {
                        Adorner adorner = ai.Adorner.Target as Adorner;
                        // A null target means the adorner was collected, so it is dropped whatever
                        // its layer.
                        if (adorner == null || adorner._layer == layer)
                        {
                            if (adorner != null) System.Diagnostics.Debug.WriteLine("DisposeAdorners: Remove Adorner: " + adorner.GetType().Name);
                            disposedAdorners.Add(ai);
                        }
                    }
                    // Example: a list of three where one adorner was collected, one is on this
                    // layer and one is on another layer keeps one item, so the element's entry
                    // stays.
                    disposedAdorners.ForEach(a => adorners.Remove(a));
                    if (adorners.Count == 0)
                    {
                        System.Diagnostics.Debug.WriteLine("DisposeAdorners: Remove AdornedElement because adorner list is empty: " + key.GetType().Name);
                        removeKeys.Add(key);
                    }
                }
            }
            // An empty list queues its key here, and a dead element queues it the same way; both
            // lead to removal.
            removeKeys.ForEach(i => _adorners.Remove(i));
        }

        /// <summary>
        /// Returns the cache key whose live Target equals the element, or null when none does. The
        /// same pass also prunes the cache: it drops dead element entries, calls ClearAdorners on
        /// every entry, and drops entries left with no adorners. Each call can therefore shrink the
        /// cache.
        /// </summary>
        private static WeakReference GetAdornedElementFromCache(FrameworkElement adornedElement)
        {
            WeakReference result = null;
            var removeKeys = new List<WeakReference>();
            foreach (WeakReference adorned in _adorners.Keys)
            {
                // A dead key's Target is null, so dead keys are only queued for removal and never
                // compared.
                if (!adorned.IsAlive)
                {
                    System.Diagnostics.Debug.WriteLine("GetAdornedElementFromCache: Remove AdornedElement: " + adorned.GetType().Name);
                    removeKeys.Add(adorned);
                }
                else
                    if (adorned.Target.Equals(adornedElement))
                        result = adorned;
                // Runs for dead and live keys alike. A key can be queued twice, once as dead and
                // once as empty; Dictionary.Remove on a key that is already gone just returns
                // false, so the second removal does nothing.
                ClearAdorners(adorned);
                if (_adorners[adorned].Count == 0)
                {
                    System.Diagnostics.Debug.WriteLine("GetAdornedElementFromCache: Remove AdornedElement because adorner list is empty: " + adorned.GetType().Name);
                    removeKeys.Add(adorned);
                }
            }
            removeKeys.ForEach(i => _adorners.Remove(i));
            return result;
        }

        /// <summary>
        /// Removes from one element's list every AdornerInfo whose adorner has been collected. The
        /// key must be present in _adorners, or the indexer throws.
        /// </summary>
        private static void ClearAdorners(WeakReference key)
        {
            List<AdornerInfo> deadAdorners;
            List<AdornerInfo> list = _adorners[key];
            deadAdorners = new List<AdornerInfo>();
            foreach (AdornerInfo ad in list)
            {
                if (!ad.Adorner.IsAlive)
                {
                    System.Diagnostics.Debug.WriteLine("ClearAdorners: Remove Adorner: " + ad.GetType().Name);
                    deadAdorners.Add(ad);
                }
            }
            // Removal is done after the loop for the same reason as above: a List cannot change
            // while it is enumerated.
            deadAdorners.ForEach(a => list.Remove(a));
        }

        /// <summary>
        /// Keeps at most one adorner of each exact type per element. The type check is
        /// GetType().Equals, so a subclass of T does not count as a T. A disposed adorner is
        /// detached and never handed back; a new one takes its place. A new adorner is attached to
        /// the adorner layer once the element raises Loaded, or, when the element is already
        /// loaded, once the current dispatcher operation is done.
        /// </summary>
        internal static T GetOrCreateAdorner<T>(FrameworkElement adornedElement) where T : Adorner
        {
            System.Diagnostics.Debug.WriteLine("Request Adorner: " + typeof (T).Name);
            List<AdornerInfo> innerList = null;

            // This lookup prunes dead and empty entries before the search.
            var cachedAdornedElement = GetAdornedElementFromCache(adornedElement);
            if (cachedAdornedElement == null)
            {
                // First request for this element: it gets a new entry whose list is filled below.
                System.Diagnostics.Debug.WriteLine("Create new adorned element entry cache entry: " + typeof (T).Name);
                innerList = new List<AdornerInfo>();
                _adorners.Add(new WeakReference(adornedElement), innerList);
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("Adorned element entry exists, try to find it: " + typeof (T).Name);
                // Reuses the element's existing list, so all adorner types for one element share
                // it.
                innerList = _adorners[cachedAdornedElement];
            }

            // Returns the first adorner of exactly type T that still has an AdornedElement; only
            // when there is none does the code fall through to create a new one.
            foreach (AdornerInfo adornerInfo in innerList)
            {
                Adorner existingAdorner = adornerInfo.Adorner.Target as Adorner;
                if (existingAdorner.AdornedElement != null && existingAdorner.GetType().Equals(typeof (T)))
                {
                    System.Diagnostics.Debug.WriteLine("Found existing Adorner: " + typeof (T).Name);
                    return (T) existingAdorner;
                }
            }

            System.Diagnostics.Debug.WriteLine("Create new Adorner: " + typeof (T).Name);
            // T must have a public constructor that accepts the adorned element; Activator throws
            // when it finds no match.
            var adorner = (Adorner) Activator.CreateInstance(typeof (T), new object[] {adornedElement});
            var ainfo = new AdornerInfo();
            // Only a weak reference goes into the cache, so the cache alone does not keep the new
            // adorner alive.
            ainfo.Adorner = new WeakReference(adorner);
            // Set to true in OnAdornedElementLoaded once the adorner has been added to the layer.
            ainfo.IsAttached = false;
            innerList.Add(ainfo);

            // One subscription is added for each adorner created, so the handler can run more than
            // once for the same element. A loaded element raises no Loaded again, and a layer made
            // inside a Loaded handler would hide the content from the tree walks of that event.
            if (adornedElement.IsLoaded)
                adornedElement.Dispatcher.BeginInvoke(new Action(() => OnAdornedElementLoaded(adornedElement, null)));
            else
                adornedElement.Loaded += OnAdornedElementLoaded;

            return (T) adorner;
        }

        /// <summary>
        /// Reached from the Loaded event or, with null args, through the dispatcher. Adds every
        /// adorner in the element's cache entry that is not yet attached to the element's adorner
        /// layer, and watches that layer for disposal.
        /// </summary>
        private static void OnAdornedElementLoaded(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("OnAdornedElementLoaded");
            FrameworkElement adornedElement = sender as FrameworkElement;
            // Detached first, so each subscription runs only once. Adorners created while the
            // element is loaded come here through the dispatcher instead.
            adornedElement.Loaded -= OnAdornedElementLoaded;
            // The entry is found again through the pruning lookup. Its list holds every adorner
            // created for the element, attached or not, so a single run can attach several of
            // them.
            var list = _adorners[GetAdornedElementFromCache(adornedElement)];

            AdornerLayer al = AdornerLayer.GetAdornerLayer(adornedElement);
            // Each run adds another subscription, so one Disposing can invoke the handler several
            // times. The first run removes the layer's adorners and later runs find nothing left
            // to remove.
            al.Disposing += OnAdornerLayerDisposing;

            Adorner curAdorner;
            foreach (AdornerInfo adornerInfo in list)
            {
                // This flag stops an adorner from being added to the layer twice when several
                // Loaded subscriptions fire for the same element; one disposed before it was
                // attached is detached and stays out.
                curAdorner = adornerInfo.Adorner.Target as Adorner;
                if (!adornerInfo.IsAttached && curAdorner.AdornedElement != null)
                {
                    al.Add(curAdorner);
                    System.Diagnostics.Debug.WriteLine("OnAdornedElementLoaded: Adorner attached: " + curAdorner.GetType().Name);
                    adornerInfo.IsAttached = true;
                }
            }
        }

        /// <summary>
        /// Unsubscribes once for each invocation and then purges the cache entries for this layer.
        /// </summary>
        private static void OnAdornerLayerDisposing(object sender, EventArgs e)
        {
            AdornerLayer layer = sender as AdornerLayer;
            layer.Disposing -= OnAdornerLayerDisposing;
            DisposeAdorners(layer);
        }

        /// <summary>
        /// Lazily created singleton whose instance state backs the description tracking and whose
        /// methods are the shared event handlers.
        /// </summary>
        private static Annotations Current
        {
            get
            {
                if (_current == null)
                    _current = new Annotations();

                return _current;
            }
        }

        
        /// <summary>
        /// IsRequired Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsRequiredProperty =
            DependencyProperty.RegisterAttached("IsRequired", typeof(bool), typeof(Annotations),
                new PropertyMetadata(false, OnIsRequiredPropertyChanged));

        /// <summary>
        /// Gets the IsRequired property.  This dependency property
        /// indicates if the element is required.
        /// </summary>
        public static bool GetIsRequired(UIElement element)
        {
            return (bool)element.GetValue(IsRequiredProperty);
        }

        /// <summary>
        /// Sets the IsRequired property.  This dependency property
        /// indicates if the element is required.
        /// </summary>
        public static void SetIsRequired(UIElement element, bool value)
        {
            element.SetValue(IsRequiredProperty, value);
        }

        /// <summary>
        /// Handles changes to the IsRequired property.
        /// </summary>
        private static void OnIsRequiredPropertyChanged(
            DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // In the designer no adorner is created, and the same guard opens every handler below.
            if (DesignerProperties.GetIsInDesignMode(sender)) return;

            bool value = (bool)e.NewValue;
            var element = sender as FrameworkElement;
            // The adorner is fetched or created even when the new value is false; in that case it
            // is created and then disposed at once.
            RequiredAdorner adorner = GetOrCreateAdorner<RequiredAdorner>(element);

            if (adorner != null)
            {
                // Inside this branch value is true, so the adorner always becomes Visible. False
                // disposes it rather than collapsing it.
                if (value)
                    adorner.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                else
                    adorner.Dispose();
            }
        }

        
        /// <summary>
        /// ShowEditTracker Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty ShowEditTrackerProperty =
            DependencyProperty.RegisterAttached("ShowEditTracker", typeof(bool), typeof(Annotations),
                new PropertyMetadata(false, OnShowEditTrackerPropertyChanged));

        /// <summary>
        /// Gets the ShowEditTracker property.  This dependency property
        /// indicates if element is tracked.
        /// </summary>
        public static bool GetShowEditTracker(UIElement element)
        {
            return (bool)element.GetValue(ShowEditTrackerProperty);
        }

        /// <summary>
        /// Sets the ShowEditTracker property.  This dependency property
        /// indicates if element is tracked.
        /// </summary>
        public static void SetShowEditTracker(UIElement element, bool value)
        {
            element.SetValue(ShowEditTrackerProperty, value);
        }

        /// <summary>
        /// Handles changes to the ShowEditTracker property.
        /// </summary>
        private static void OnShowEditTrackerPropertyChanged(
            DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(sender)) return;

            bool value = (bool)e.NewValue;
            var element = sender as FrameworkElement;
            // On true nothing else is set, because creating the adorner is enough to show it once
            // the element loads.
            EditTrackerAdorner adorner = GetOrCreateAdorner<EditTrackerAdorner>(element);

            if (adorner != null)
            {
                if (!value)
                    adorner.Dispose();
            }
        }


        /// <summary>
        /// AttachEditContextMenu Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty AttachEditContextMenuProperty =
            DependencyProperty.RegisterAttached("AttachEditContextMenu", typeof(bool), typeof(Annotations),
                new PropertyMetadata(false, OnAttachEditContextMenuPropertyChanged));

        /// <summary>
        /// Gets the AttachEditContextMenu property.  This dependency property
        /// indicates if element is attached to a edit context menu.
        /// </summary>
        public static bool GetAttachEditContextMenu(UIElement element)
        {
            return (bool)element.GetValue(AttachEditContextMenuProperty);
        }

        /// <summary>
        /// Sets the AttachEditContextMenu property.  This dependency property
        /// indicates if element is attached to a edit context menu.
        /// </summary>
        public static void SetAttachEditContextMenu(UIElement element, bool value)
        {
            element.SetValue(AttachEditContextMenuProperty, value);
        }

        /// <summary>
        /// Handles changes to the AttachEditContextMenu property.
        /// </summary>
        private static void OnAttachEditContextMenuPropertyChanged(
            DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(sender)) return;

            bool value = (bool)e.NewValue;
            var element = sender as FrameworkElement;
            // Same pattern as the edit tracker: true creates or reuses the adorner, and false
            // disposes it.
            EditContextMenuAdorner adorner = GetOrCreateAdorner<EditContextMenuAdorner>(element);

            if (adorner != null)
            {
                if (!value)
                    adorner.Dispose();
            }
        }

        /// <summary>
        /// AttachEditorToolbar Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty AttachEditorToolbarProperty =
            DependencyProperty.RegisterAttached("AttachEditorToolbar", typeof(bool), typeof(Annotations),
                new PropertyMetadata(false, OnAttachEditorToolbarPropertyChanged));

        /// <summary>
        /// Gets the AttachEditorToolbar property.  This dependency property
        /// indicates if element is attached to an edit toolbar.
        /// </summary>
        public static bool GetAttachEditorToolbar(UIElement element)
        {
            return (bool)element.GetValue(AttachEditorToolbarProperty);
        }

        /// <summary>
        /// Sets the AttachEditorToolbar property.  This dependency property
        /// indicates if element is attached to an edit toolbar.
        /// </summary>
        public static void SetAttachEditorToolbar(UIElement element, bool value)
        {
            element.SetValue(AttachEditorToolbarProperty, value);
        }

        /// <summary>
        /// Handles changes to the AttachEditorToolbar property.
        /// </summary>
        private static void OnAttachEditorToolbarPropertyChanged(
            DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(sender)) return;

            bool value = (bool)e.NewValue;
            var element = sender as FrameworkElement;
            // Same pattern again, for the editor toolbar adorner.
            EditorToolbarAdorner adorner = GetOrCreateAdorner<EditorToolbarAdorner>(element);

            if (adorner != null)
            {
                if (!value)
                    adorner.Dispose();
            }
        }


        /// <summary>
        /// RequiredToolTipText Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty RequiredToolTipTextProperty =
            DependencyProperty.RegisterAttached("RequiredToolTipText", typeof(string), typeof(Annotations),
                new PropertyMetadata("", OnRequiredToolTipTextPropertyChanged));

        /// <summary>
        /// Gets the RequiredToolTipText property.  This dependency property
        /// indicates the tool tip text that shown on the required adorner.
        /// </summary>
        public static string GetRequiredToolTipText(UIElement element)
        {
            return (string)element.GetValue(RequiredToolTipTextProperty);
        }

        /// <summary>
        /// Sets the RequiredToolTipText property.  This dependency property
        /// indicates the tool tip text that shown on the required adorner.
        /// </summary>
        public static void SetRequiredToolTipText(UIElement element, string value)
        {
            element.SetValue(RequiredToolTipTextProperty, value);
        }

        /// <summary>
        /// Handles changes to the RequiredToolTipText property.
        /// </summary>
        private static void OnRequiredToolTipTextPropertyChanged(
            DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(sender)) return;

            string value = (string)e.NewValue;
            var element = sender as FrameworkElement;
            // This is the same RequiredAdorner that IsRequired uses, because lookup matches the
            // exact type. Setting the tooltip first therefore creates the adorner, and IsRequired
            // reuses it later. After IsRequired goes false and disposes it, a later tooltip change
            // creates a fresh one.
            RequiredAdorner adorner = GetOrCreateAdorner<RequiredAdorner>(element);

            if (adorner != null)
            {
                adorner.ToolTip = value;
            }
        }


        /// <summary>
        /// CueBannerText Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty CueBannerTextProperty =
            DependencyProperty.RegisterAttached("CueBannerText", typeof(string), typeof(Annotations),
                new PropertyMetadata(string.Empty, OnCueBannerTextPropertyChanged));

        /// <summary>
        /// Gets the CueBannerText property.  This dependency property
        /// indicates the text shown when the element has no content.
        /// </summary>
        public static string GetCueBannerText(UIElement element)
        {
            return (string)element.GetValue(CueBannerTextProperty);
        }

        /// <summary>
        /// Sets the CueBannerText property.  This dependency property
        /// indicates the text shown when the element has no content.
        /// </summary>
        public static void SetCueBannerText(UIElement element, string value)
        {
            element.SetValue(CueBannerTextProperty, value);
        }

        /// <summary>
        /// Handles changes to the CueBannerText property.
        /// </summary>
        private static void OnCueBannerTextPropertyChanged(
            DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(sender)) return;

            string value = (string)e.NewValue;
            var element = sender as FrameworkElement;
            // The handler runs only on an actual change, so the default empty text creates no
            // adorner until some text is set.
            CueBannerAdorner adorner = GetOrCreateAdorner<CueBannerAdorner>(element);

            if (adorner != null)
            {
                // remove adorner when cue banner text is empty, so hit testing works for the textbox
                if (string.IsNullOrEmpty(value))
                {
                    adorner.Dispose();
                }
                else
                {
                    adorner.CueBanner = value;
                    // In this branch the text is non-empty, so the result is always Visible.
                    adorner.Visibility = !string.IsNullOrEmpty(value) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }


        /// <summary>
        /// ShowElementTracker Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty ShowElementTrackerProperty =
            DependencyProperty.RegisterAttached("ShowElementTracker", typeof (bool), typeof (Annotations),
                                                new PropertyMetadata(false, OnShowElementTrackerPropertyChanged));

        /// <summary>
        /// Gets the ShowElementTracker property.  This dependency property
        /// indicates if element is tracked.
        /// </summary>
        public static bool GetShowElementTracker(UIElement element)
        {
            return (bool) element.GetValue(ShowElementTrackerProperty);
        }

        /// <summary>
        /// Sets the ShowElementTracker property.  This dependency property
        /// indicates if element is tracked.
        /// </summary>
        public static void SetShowElementTracker(UIElement element, bool value)
        {
            element.SetValue(ShowElementTrackerProperty, value);
        }

        /// <summary>
        /// Handles changes to the ShowElementTracker property.
        /// </summary>
        private static void OnShowElementTrackerPropertyChanged(
            DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(sender)) return;

            bool value = (bool) e.NewValue;
            var element = sender as FrameworkElement;
            // False disposes the adorner; true sets ShowTracker on the new or reused one.
            ElementTrackerAdorner adorner = GetOrCreateAdorner<ElementTrackerAdorner>(element);

            if (adorner != null)
            {
                if (!value)
                    adorner.Dispose();
                else
                    adorner.ShowTracker = value;
            }
        }

        /// <summary>
        /// HighlightOnFocus Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty HighlightOnFocusProperty =
            DependencyProperty.RegisterAttached("HighlightOnFocus", typeof (bool), typeof (Annotations),
                                                new PropertyMetadata(false, OnHighlightOnFocusPropertyChanged));

        /// <summary>
        /// Gets the HighlightOnFocus property.  This dependency property
        /// indicates if element is highlighted on focus.
        /// </summary>
        public static bool GetHighlightOnFocus(UIElement element)
        {
            return (bool) element.GetValue(HighlightOnFocusProperty);
        }

        /// <summary>
        /// Sets the HighlightOnFocus property.  This dependency property
        /// indicates if element is highlighted on focus.
        /// </summary>
        public static void SetHighlightOnFocus(UIElement element, bool value)
        {
            element.SetValue(HighlightOnFocusProperty, value);
        }

        /// <summary>
        /// Handles changes to the HighlightOnFocus property.
        /// </summary>
        private static void OnHighlightOnFocusPropertyChanged(
            DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(sender)) return;

            bool value = (bool) e.NewValue;
            var element = sender as FrameworkElement;
            // True turns on Show for the adorner; false disposes it, so a later true creates a new
            // one.
            HighlightAdorner adorner = GetOrCreateAdorner<HighlightAdorner>(element);

            if (adorner != null)
            {
                if (value)
                    adorner.Show = value;
                else
                    adorner.Dispose();
            }
        }

        /// <summary>
        /// AttachSmartTag Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty AttachSmartTagProperty =
            DependencyProperty.RegisterAttached("AttachSmartTag", typeof(Menu), typeof(Annotations),
                new PropertyMetadata(null, OnAttachSmartTagPropertyChanged));

        /// <summary>
        /// Gets the AttachSmartTag property.  This dependency property
        /// indicates the smart tag for the element.
        /// </summary>
        public static Menu GetAttachSmartTag(UIElement element)
        {
            return (Menu)element.GetValue(AttachSmartTagProperty);
        }

        /// <summary>
        /// Sets the AttachSmartTag property.  This dependency property
        /// indicates the smart tag for the element.
        /// </summary>
        public static void SetAttachSmartTag(UIElement element, Menu value)
        {
            element.SetValue(AttachSmartTagProperty, value);
        }

        /// <summary>
        /// Handles changes to the AttachSmartTag property.
        /// </summary>
        private static void OnAttachSmartTagPropertyChanged(
            DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(sender)) return;

            // A null menu means the smart tag is removed; any other menu replaces the one the
            // adorner shows.
            Menu menu = (Menu)e.NewValue;
            var element = sender as FrameworkElement;
            SmartTagAdorner adorner = GetOrCreateAdorner<SmartTagAdorner>(element);

            if (adorner != null)
            {
                // remove adorner when there is no menu
                if (menu == null)
                {
                    adorner.Dispose();
                }
                else
                {
                    adorner.Menu = menu;
                }
            }
        }

        /// <summary>
        /// ApplyDataAnnotations Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty ApplyDataAnnotationsProperty =
            DependencyProperty.RegisterAttached("ApplyDataAnnotations", typeof(bool), typeof(Annotations),
                new PropertyMetadata(false, OnApplyDataAnnotationsChanged));

        /// <summary>
        /// Setting true subscribes to Loaded so that the walk runs once the visual tree under the
        /// element exists. Setting false does not remove a subscription that has not run yet.
        /// </summary>
        private static void OnApplyDataAnnotationsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(d)) return;
            var element = d as FrameworkElement;

            if (element != null)
            {
                bool value = (bool) e.NewValue;
                if (value)
                {
                    element.Loaded += Current.OnApplyDataAnnotationsLoaded;
                }
            }
        }

        /// <summary>
        /// Runs the same walk at once, for a container that is already loaded. The container has to
        /// be a FrameworkElement, because the handler unsubscribes from its Loaded event.
        /// </summary>
        public static void ApplyDataAnnotationsToContainer(DependencyObject container)
        {
            Current.OnApplyDataAnnotationsLoaded(container, new RoutedEventArgs());
        }

        /// <summary>
        /// Unsubscribes first, so each true setting leads to a single walk.
        /// </summary>
        private void OnApplyDataAnnotationsLoaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            element.Loaded -= Current.OnApplyDataAnnotationsLoaded;
            // The walk starts at the element's children, so the element itself gets no
            // annotations.
            ApplyDataAnnotations((DependencyObject)sender);
        }

        /// <summary>
        /// Depth-first walk of the visual tree below o that applies annotations to each Control it
        /// meets.
        /// </summary>
        private void ApplyDataAnnotations(DependencyObject o)
        {
            if (o != null)
            {
                for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(o); i++)
                {
                    var child = System.Windows.Media.VisualTreeHelper.GetChild(o, i);
                    // A ContentPresenter is replaced by its Content. When that content is not a
                    // DependencyObject, child becomes null and this branch is not descended.
                    if (child is System.Windows.Controls.ContentPresenter)
                        child = (child as System.Windows.Controls.ContentPresenter).Content as DependencyObject;

                    Control control = child as Control;
                    // Only Control instances whose type is not assignable to Panel are processed,
                    // but every non-null child is still descended.
                    if (control != null && !typeof (Panel).IsAssignableFrom(control.GetType()))
                    {
                        ApplyDataAnnotationsForElement(control);
                    }

                    if (child != null)
                    {
                        ApplyDataAnnotations(child);
                    }
                }
            }
        }

        internal static void ApplyDataAnnotation(FrameworkElement element)
        {
            Current.ApplyDataAnnotationsForElement(element);
        }

        /// <summary>
        /// Scans the public static DependencyProperty fields of the element's type and its base
        /// types. For each property whose binding has a data item and a path, it resolves the
        /// actual source object and member name, then reads attributes from that member.
        /// </summary>
        internal void ApplyDataAnnotationsForElement(FrameworkElement element)
        {
            var fields = element.GetType().GetFields(
                System.Reflection.BindingFlags.Public | 
                System.Reflection.BindingFlags.Static |
                System.Reflection.BindingFlags.FlattenHierarchy |
                System.Reflection.BindingFlags.GetProperty);

            foreach (var field in fields)
            {
                if (field.FieldType == typeof(DependencyProperty))
                {
                    var depProp = (DependencyProperty)field.GetValue(null);
                    var bindingExpression = element.GetBindingExpression(depProp);
                    if (bindingExpression != null && bindingExpression.DataItem != null &&
                        bindingExpression != null && bindingExpression.ParentBinding != null &&
                        bindingExpression.ParentBinding.Path != null && bindingExpression.ParentBinding.Path.Path != null)
                    {
                        string memberName;
                        // The member name comes out through the out parameter, and attributes are
                        // read from the runtime type of the resolved source.
                        var currentSource = BindingHelpers.GetRealBindingSource(bindingExpression, bindingExpression.DataItem, out memberName);

                        // Only an explicit AllowEdit of false disables the control. True or a
                        // missing attribute leaves IsEnabled as it is, and the control is never
                        // re-enabled here.
                        var editable = AnnotationReader.GetAttributeValue<EditableAttribute, bool?>(currentSource.GetType(), memberName, "AllowEdit");
                        if (editable.HasValue && !editable.Value && element is Control)
                        {
                            ((Control)element).IsEnabled = false;
                        }

                        // Setting IsRequired goes through OnIsRequiredPropertyChanged, which
                        // creates the RequiredAdorner.
                        var required = AnnotationReader.GetAttributeExists<RequiredAttribute>(currentSource.GetType(), memberName);
                        if (required)
                        {
                            SetIsRequired(element, true);
                        }

                        // The length is applied only to a TextBox or to the inner text box of a
                        // DatePicker; GetTextBox returns null for every other element.
                        var maxLength = AnnotationReader.GetAttributeValue<StringLengthAttribute, int?>(currentSource.GetType(), memberName, "MaximumLength");
                        if (maxLength.HasValue)
                        {
                            var textbox = GetTextBox(element);
                            if (textbox != null)
                            {
                                textbox.MaxLength = maxLength.Value;
                            }
                        }

                        // A non-empty DataFormatString replaces the binding's StringFormat through
                        // BindingHelpers.ChangeBinding.
                        string formatString = AnnotationReader.GetAttributeValue<DisplayFormatAttribute, string>(currentSource.GetType(), memberName, "DataFormatString");
                        if (!string.IsNullOrEmpty(formatString))
                        {
                            BindingHelpers.ChangeBinding(element, depProp, b => b.StringFormat = formatString);
                        }

                        // A non-empty NullDisplayText becomes the cue banner, which creates a
                        // CueBannerAdorner through OnCueBannerTextPropertyChanged.
                        string nullDisplayText = AnnotationReader.GetAttributeValue<DisplayFormatAttribute, string>(currentSource.GetType(), memberName, "NullDisplayText");
                        if (!string.IsNullOrEmpty(nullDisplayText))
                        {
                            SetCueBannerText(element, nullDisplayText);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the text box that can take MaxLength: the element itself, the inner part of a
        /// DatePicker, or null.
        /// </summary>
        private static TextBox GetTextBox(object element)
        {
            if (element is TextBox)
            {
                return (TextBox)element;
            }
            else if (element.GetType().Name == "DatePicker")
            {
                // A DatePicker is matched by its exact runtime type name, so a subclass with
                // another name is not matched. Its template parts "PART_Watermark" and "PART_TextBox" are
                // looked up by name, so the template has to be applied. The watermark content is
                // cleared as part of this lookup.
                Control dp = element as Control;
                var watermark = TreeHelper.FindDescendent(dp, "PART_Watermark") as ContentControl;
                watermark.Content = null;
                return TreeHelper.FindDescendent(dp, "PART_TextBox") as TextBox;
            }
            else
                return null;
        }

        public static void SetApplyDataAnnotations(UIElement element, bool value)
        {
            element.SetValue(ApplyDataAnnotationsProperty, value);
        }

        public static bool GetApplyDataAnnotations(UIElement element)
        {
            return (bool)element.GetValue(ApplyDataAnnotationsProperty);
        }

        /// <summary>
        /// Set on a container; the value is the element whose Content, Text or Header shows the
        /// focused control's description.
        /// </summary>
        public static readonly DependencyProperty DescriptionDisplayControlProperty =
            DependencyProperty.RegisterAttached("DescriptionDisplayControl", typeof(FrameworkElement), typeof(Annotations),
                new PropertyMetadata(null, OnDescriptionDisplayControlChanged));

        /// <summary>
        /// A non-null value starts tracking when the container loads. A null value removes both
        /// load handlers and tears down any tracking. Removing an event handler that was never
        /// added has no effect, so this works in any state.
        /// </summary>
        private static void OnDescriptionDisplayControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(d)) return;

            var container = d as FrameworkElement;
            if (container != null)
            {
                var label = e.NewValue as FrameworkElement;
                if (label != null)
                {
                    container.Loaded += Current.OnShowDescriptionWindowLoaded;
                }
                else
                {
                    container.Loaded -= Current.OnShowDescriptionWindowLoaded;
                    container.Unloaded -= Current.OnShowDescriptionWindowUnloaded;
                    UnloadDescriptionTracker(container);
                }
            }
        }

        /// <summary>
        /// Registers the container, hooks its bound descendants, and writes the default text into
        /// the label of every tracked container.
        /// </summary>
        private void OnShowDescriptionWindowLoaded(object sender, RoutedEventArgs e)
        {
            var container = sender as FrameworkElement;
            if (container != null)
            {
                container.Loaded -= Current.OnShowDescriptionWindowLoaded;
                container.Unloaded += Current.OnShowDescriptionWindowUnloaded;

                // Both collections are created lazily, because UnloadDescriptionTracker sets them
                // to null once they are empty.
                if (_descriptionTargets == null) _descriptionTargets = new List<FrameworkElement>();
                if (_descriptionControls == null) _descriptionControls = new Dictionary<FrameworkElement, List<WeakReference>>();
                _descriptionTargets.Add(container);
                AddFocusHandlerToChilds(container, container);
                // This resets the labels of all tracked containers, not only this one.
                SetDescriptionDefaultText();
            }
        }

        /// <summary>
        /// Removes the focus hooks for the container while it is out of the tree.
        /// </summary>
        private void OnShowDescriptionWindowUnloaded(object sender, RoutedEventArgs e)
        {
            var container = sender as FrameworkElement;
            if (container != null)
            {
                container.Unloaded -= Current.OnShowDescriptionWindowUnloaded;
                UnloadDescriptionTracker(container);
                // Tracking starts again when the container is loaded again.
                container.Loaded += Current.OnShowDescriptionWindowLoaded;
            }
        }

        /// <summary>
        /// Recursively hooks GotFocus and LostFocus on descendant controls that are tab stops or
        /// DatePickers, are enabled, and have a bound property with a data item. Controls are held
        /// weakly for each container. The handlers stay when a control alone is unloaded, as the
        /// content that an AdornerDecorator wraps is unloaded and loaded again; they are removed
        /// when the container is unloaded.
        /// </summary>
        public void AddFocusHandlerToChilds(FrameworkElement container, DependencyObject o)
        {
            if (o != null)
            {
                for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(o); i++)
                {
                    var child = System.Windows.Media.VisualTreeHelper.GetChild(o, i);
                    Control control = child as Control;
                    if (control != null && !(child is System.Windows.Controls.TextBlock) &&
                        (control.IsTabStop || control.GetType().Name.Equals("DatePicker")) && control.IsEnabled && HasBinding(control))
                    {
                        // Requires _descriptionControls to be non-null;
                        // OnShowDescriptionWindowLoaded creates it before calling in.
                        if (!_descriptionControls.ContainsKey(container)) _descriptionControls.Add(container, new List<WeakReference>());
                        _descriptionControls[container].Add(new WeakReference(control));
                        control.GotFocus += Current.OnShowDescriptionGotFocus;
                        control.LostFocus += Current.OnShowDescriptionLostFocus;
                    }

                    // Descends into hooked controls too, so matching controls inside them are
                    // hooked as well.
                    if (child != null)
                    {
                        AddFocusHandlerToChilds(container, child);
                    }
                }
            }
        }

        /// <summary>
        /// Unhooks every control still alive that was hooked for the container and removes the
        /// container from both collections. Each collection is set to null when it becomes empty,
        /// and the next load creates it again.
        /// </summary>
        internal static void UnloadDescriptionTracker(FrameworkElement container)
        {
            if (Current._descriptionControls == null || !Current._descriptionControls.ContainsKey(container))
            {
                // The container never got any hooked controls, so only its registration is
                // removed.
                if (Current._descriptionTargets != null && Current._descriptionTargets.Contains(container)) Current._descriptionTargets.Remove(container);
            }
            else
            {
                Control control;
                foreach (WeakReference c in Current._descriptionControls[container])
                {
                    if (c.IsAlive)
                    {
                        control = c.Target as Control;
                        control.GotFocus -= Current.OnShowDescriptionGotFocus;
                        control.LostFocus -= Current.OnShowDescriptionLostFocus;
                    }
                }
                // Collected controls have no handlers left to remove; their references are simply
                // dropped with the list.
                Current._descriptionControls[container].Clear();
                Current._descriptionControls.Remove(container);
                if (Current._descriptionControls.Count == 0) Current._descriptionControls = null;
                if (Current._descriptionTargets.Contains(container)) Current._descriptionTargets.Remove(container);
                if (Current._descriptionTargets.Count == 0) Current._descriptionTargets = null;
            }
        }

        /// <summary>
        /// Finds the container that owns the focused control and shows the control's description in
        /// that container's display control.
        /// </summary>
        private void OnShowDescriptionGotFocus(object sender, RoutedEventArgs e)
        {
            var targetControl = sender as FrameworkElement;
            if (targetControl != null)
            {
                FrameworkElement container = null;

                // The break leaves only the inner loop. If a control was hooked for more than one
                // container, the last matching container in enumeration order is used.
                foreach (var key in _descriptionControls.Keys)
                {
                    foreach (WeakReference c in _descriptionControls[key])
                    {
                        if (c.IsAlive && c.Target == targetControl)
                        {
                            container = key;
                            break;
                        }
                    }
                }

                // The variable now holds the display control, not the container.
                container = GetDescriptionDisplayControl(container);
                if (container != null) ShowDescription(targetControl, container);
            }
        }

        /// <summary>
        /// Puts the default text back into every tracked label, not only the one that belongs to
        /// this control.
        /// </summary>
        private void OnShowDescriptionLostFocus(object sender, RoutedEventArgs e)
        {
            SetDescriptionDefaultText();
        }

        /// <summary>
        /// Requires _descriptionTargets to be non-null. Each container with a display control gets
        /// its own DescriptionDefaultText.
        /// </summary>
        private void SetDescriptionDefaultText()
        {
            FrameworkElement label;
            foreach (FrameworkElement container in _descriptionTargets)
            {
                label = GetDescriptionDisplayControl(container);
                if (label != null)
                {
                    ApplyDescriptionContent(label, GetDescriptionDefaultText(container));
                }
            }
        }

        /// <summary>
        /// A ContentControl gets the text as Content. Any other element gets it through a public
        /// property named Text, or else Header, found by reflection; the property must accept a
        /// string. An element with neither is left unchanged.
        /// </summary>
        private void ApplyDescriptionContent(FrameworkElement element, string description)
        {
            if (element is System.Windows.Controls.ContentControl)
            {
                ((System.Windows.Controls.ContentControl)element).Content = description;
            }
            else
            {
                if (element.GetType().GetProperty("Text") != null) element.GetType().GetProperty("Text").SetValue(element, description, new object[0]);
                else if (element.GetType().GetProperty("Header") != null) element.GetType().GetProperty("Header").SetValue(element, description, new object[0]);
            }
        }

        /// <summary>
        /// True as soon as any registered dependency property of the element has a binding with a
        /// non-null data item; it uses the same field scan as ApplyDataAnnotationsForElement.
        /// </summary>
        private bool HasBinding(FrameworkElement element)
        {
            var fields = element.GetType().GetFields(
                System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.Static |
                System.Reflection.BindingFlags.FlattenHierarchy |
                System.Reflection.BindingFlags.GetProperty);

            foreach (var field in fields)
            {
                if (field.FieldType == typeof(DependencyProperty))
                {
                    var depProp = (DependencyProperty)field.GetValue(null);
                    var bindingExpression = element.GetBindingExpression(depProp);
                    if (bindingExpression != null)
                    {
                        var dataItem = bindingExpression.DataItem;

                        if (dataItem != null)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the Display Description of the member behind each bound property. Each non-empty
        /// description overwrites the label, so when several bound properties have one, the last
        /// one enumerated is shown.
        /// </summary>
        private void ShowDescription(FrameworkElement element, FrameworkElement label)
        {
            var fields = element.GetType().GetFields(
                System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.Static |
                System.Reflection.BindingFlags.FlattenHierarchy |
                System.Reflection.BindingFlags.GetProperty);

            foreach (var field in fields)
            {
                if (field.FieldType == typeof(DependencyProperty))
                {
                    var depProp = (DependencyProperty)field.GetValue(null);
                    var bindingExpression = element.GetBindingExpression(depProp);
                    if (bindingExpression != null)
                    {
                        var dataItem = bindingExpression.DataItem;                       

                        if (dataItem != null)
                        {
                            string memberName;
                            dataItem = BindingHelpers.GetRealBindingSource(bindingExpression, dataItem, out memberName);

                            // An empty or missing description leaves the label as it was, usually
                            // the default text written when focus was lost.
                            string content = AnnotationReader.GetAttributeValue<DisplayAttribute, string>(dataItem.GetType(), memberName, "Description");
                            if (!string.IsNullOrEmpty(content))
                            {
                                ApplyDescriptionContent(label, content);
                            }
                        }
                    }
                }
            }
        }

        public static void SetDescriptionDisplayControl(UIElement element, FrameworkElement value)
        {
            element.SetValue(DescriptionDisplayControlProperty, value);
        }

        /// <summary>
        /// Returns null when the property is unset; callers write nothing in that case.
        /// </summary>
        public static FrameworkElement GetDescriptionDisplayControl(UIElement element)
        {
            return (FrameworkElement)element.GetValue(DescriptionDisplayControlProperty);
        }

        /// <summary>
        /// Text shown for a container while none of its tracked controls has focus. It has no
        /// change callback, so a new value appears at the next LostFocus or load.
        /// </summary>
        public static readonly DependencyProperty DescriptionDefaultTextProperty =
            DependencyProperty.RegisterAttached("DescriptionDefaultText", typeof(string), typeof(Annotations),
                new PropertyMetadata(""));

        public static void SetDescriptionDefaultText(UIElement element, string value)
        {
            element.SetValue(DescriptionDefaultTextProperty, value);
        }

        public static string GetDescriptionDefaultText(UIElement element)
        {
            return (string)element.GetValue(DescriptionDefaultTextProperty);
        }
    }
}
