// Stand-in for Telerik UI for WPF: the filters of a RadGridView; an item is shown when every filter
// matches it.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Telerik.Windows.Data
{
    public class FilterDescriptor
    {
        private readonly Predicate<object> _Predicate;

        public FilterDescriptor(object owner, Predicate<object> predicate)
        {
            Owner = owner;
            _Predicate = predicate;
        }

        /// <summary>The column (or other source) the filter belongs to.</summary>
        public object Owner { get; private set; }

        public bool Matches(object item)
        {
            return _Predicate(item);
        }
    }

    /// <summary>
    /// While notifications are suspended, changes are kept quiet; ResumeNotifications reports them
    /// once, so the grid filters once.
    /// </summary>
    public class FilterDescriptorCollection : ObservableCollection<FilterDescriptor>
    {
        private int _SuspendCount;

        public void SuspendNotifications()
        {
            _SuspendCount++;
        }

        public void ResumeNotifications()
        {
            if (_SuspendCount > 0 && --_SuspendCount == 0)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public bool Matches(object item)
        {
            return this.All(d => d.Matches(item));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_SuspendCount == 0)
            {
                base.OnCollectionChanged(e);
            }
        }
    }
}
