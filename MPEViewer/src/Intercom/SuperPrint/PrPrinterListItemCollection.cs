/*
 * Observable list of printer items. It attaches an empty PropertyChanged handler to each added
 * item and detaches it from each removed one.
 */
namespace Intercom.SuperPrint
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Collections.Specialized;
    using System.Linq;

    public class PrPrinterListItemCollection : ObservableCollection<PrPrinterListItem>
    {


        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // The base event is raised before handlers are attached or detached, and each item
            // must implement INotifyPropertyChanged for the cast to succeed.
            base.OnCollectionChanged(e);
            if (e.NewItems != null)
                e.NewItems.Cast<INotifyPropertyChanged>().ForEach(
                    inpc => inpc.PropertyChanged += DataObject_Changed);
            if (e.OldItems != null)
                e.OldItems.Cast<INotifyPropertyChanged>().ForEach(
                    inpc => inpc.PropertyChanged -= DataObject_Changed);
        }

        void DataObject_Changed(object sender, PropertyChangedEventArgs e)
        {
            // NOP
        }
    }
}
