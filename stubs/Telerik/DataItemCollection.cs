// Stand-in for Telerik UI for WPF: the items a RadGridView shows, after its filters.
using System.Collections;
using System.Windows.Controls;

namespace Telerik.Windows.Data
{
    public class DataItemCollection : IEnumerable
    {
        private readonly ItemCollection _Items;

        public DataItemCollection(ItemCollection items)
        {
            _Items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return ((IEnumerable)_Items).GetEnumerator();
        }
    }
}
