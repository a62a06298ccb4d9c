/*
 * Extends ObservableCollection with bulk operations that change the inner Items list directly and
 * skip per-item notifications. AddRange raises one Reset event afterwards, even for empty input.
 * ClearItems raises nothing on its own, so ReplaceWith ends with a single Reset event.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace CytaNo.Models
{
    public class ExtendedObservableCollection<T> : ObservableCollection<T>
    {
        public ExtendedObservableCollection() : base() { }
        public ExtendedObservableCollection(IEnumerable<T> Parts) : base(Parts) { }

        public void ClearItems()
        {
            this.Items.Clear();
        }
        public void ReplaceWith(IEnumerable<T> Parts)
        {
            ClearItems();
            AddRange(Parts);
        }
        public void AddRange(IEnumerable<T> Parts)
        {
            foreach (var Part in Parts)
            {
                this.Items.Add(Part);
            }
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }


}
