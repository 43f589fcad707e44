// Stand-in for the CollectionMtLib library, which no package registry serves: a collection that
// takes items from any thread and keeps an ObservableCollection copy for WPF bindings.
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace CollectionMtLib
{
    public class CollectionMtWithAsyncObservableCollectionReadOnlyCopy<T>
    {
        private readonly object _lock = new object();

        /// <summary>The copy for bindings; changed on the WPF dispatcher when there is one.</summary>
        public ObservableCollection<T> ObsColl { get; } = new ObservableCollection<T>();

        public void Add(T item)
        {
            Dispatcher dispatcher = UiDispatcher();
            if (dispatcher == null || dispatcher.CheckAccess())
                lock (_lock) ObsColl.Add(item);
            else
                dispatcher.BeginInvoke(new Action(() => ObsColl.Add(item)));
        }

        private static Dispatcher UiDispatcher()
        {
            try { return ApplicationDispatcher(); }
            catch (Exception) { return null; } // no WPF here (as under Mono)
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher ApplicationDispatcher() => Application.Current?.Dispatcher;
    }
}
