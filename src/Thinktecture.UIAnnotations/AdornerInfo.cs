using System;

namespace Thinktecture.UIAnnotations
{
    /// <summary>
    /// Cache entry of Annotations: a weakly held adorner and whether it has been added to its
    /// adorner layer yet.
    /// </summary>
    internal class AdornerInfo
    {
        public WeakReference Adorner { get; set; }

        public bool IsAttached { get; set; }
    }
}
