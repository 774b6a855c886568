/*
 * Holds an observable list of brushes and weakly tracks the visuals that draw with them, so that
 * any change to the list re-applies the brushes to each still-living Image. AddParent and
 * RemoveParent maintain the weak-reference list, and OnCollectionChanged walks it after raising
 * the normal change notification. Weak references let tracked images be garbage collected without
 * being removed first.
 */
namespace RelativeBrushes;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows.Media;

/// <summary>
/// Special class of collection that includes the ability to cache and invalidate image parts that
/// need re-drawing due to colour changes
/// </summary>
public class BrushCollection : ObservableCollection<Brush>
{
    public WeakReference Parent;

    private List<WeakReference> _parents;

    /// <summary>
    /// Created on first use, so a collection that never gets a parent allocates no list.
    /// </summary>
    private List<WeakReference> Parents
    {
        get
        {
            if (_parents == null)
            {
                _parents = new List<WeakReference>();
            }
            return _parents;
        }
    }

    /// <summary>
    /// Add a visual as a parent.
    /// </summary>
    /// <param name="visual">Visual to track; null is ignored.</param>
    public void AddParent(Visual visual)
    {
        if (visual == null)
        {
            return;
        }
        Parents.Add(new WeakReference(visual));
    }

    /// <summary>
    /// Remove a particular visual parent.
    /// </summary>
    public void RemoveParent(Visual visual)
    {
        if (visual == null)
        {
            return;
        }

        // Matches the weak target by reference and removes only the first hit; AddParent does not
        // check for duplicates, so a visual added twice needs two removals.
        int i = Parents.FindIndex(wr => wr.Target == visual);
        if (i >= 0)
        {
            Parents.RemoveAt(i);
        }

    }

    /// <summary>
    /// Re-creates the cloned image source of every live Image parent with the current brushes.
    /// </summary>
    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        base.OnCollectionChanged(e);
        foreach (var wr in Parents)
        {
            // Dead references are skipped but stay in the list, and live visuals that are not
            // Image controls are ignored.
            if (wr.IsAlive)
            {
                var image = wr.Target as System.Windows.Controls.Image;
                if (image != null)
                {
                    var template = image.Source;
                    Props.SetBrushesToClonedImageSource(image, template, this);
                }
            }
        }
    }
}
