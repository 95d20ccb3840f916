/*
 * An ObservableCollection that records every CollectionChanged handler attached through its event,
 * so all of them can be detached in one call. The same teardown is passed on to any items that
 * implement IRemoveListeners.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Facebook.Extensions
{
    public class LLSObservableCollection<T> : ObservableCollection<T>, INotifyCollectionChanged, IRemoveListeners
    {
        private List<object> collectionChangedDelegates = new List<object>();
        /// <summary>
        /// Each add and remove is mirrored into the list, so it matches the base event's
        /// subscribers.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                base.CollectionChanged += value;
                this.collectionChangedDelegates.Add(value);
            }
            remove
            {
                base.CollectionChanged -= value;
                this.collectionChangedDelegates.Remove(value);
            }
        }

        public void RemoveListeners()
        {
            foreach (NotifyCollectionChangedEventHandler call in this.collectionChangedDelegates)
            {
                base.CollectionChanged -= call;
            }
            // The list is cleared after the loop, because removing entries inside the foreach
            // would modify the list being enumerated.
            this.collectionChangedDelegates.Clear();

            // Items of other types are skipped.
            foreach (T element in this)
            {
                if (element is IRemoveListeners)
                {
                    ((IRemoveListeners)element).RemoveListeners();
                }
            }
        }
    }
}
