/*
 * Pairs a read-only key with an observable collection whose items are copied in at construction
 * through the inner list, so no change events fire.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZalnoTec
{
    public class Grupo<TKey, TItem> : ObservableCollection<TItem>
    {
        public TKey Key { get; private set; }

        public Grupo(TKey key, IEnumerable<TItem> items)
        {
            Key = key;
            foreach (var item in items)
                this.Items.Add(item);
        }
    }
}
