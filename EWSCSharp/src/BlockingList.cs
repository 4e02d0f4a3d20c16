using System;
using System.Collections.Generic;
using System.Threading;


namespace EWSCSharp
{
    /// <summary>
    /// A bounded first-in first-out list shared by threads. Add refuses when the list is closed or
    /// full; TakeFirst waits a short time for an entry and returns null when there is none.
    /// </summary>
    public class BlockingList<T> where T : class
    {
        private const int TAKE_WAIT_MS = 200;

        private readonly Queue<T> _items = new Queue<T>();
        private readonly int _capacity;
        private bool _open;

        public BlockingList(int capacity)
        {
            _capacity = capacity;
        }

        public void Open()
        {
            lock (_items) {
                _open = true;
            }
        }

        public void Close()
        {
            lock (_items) {
                _open = false;
                _items.Clear();
            }
        }

        public bool isOpen()
        {
            lock (_items) {
                return _open;
            }
        }

        public bool Add(T item)
        {
            lock (_items) {
                if (!_open || _items.Count >= _capacity) {
                    return false;
                }
                _items.Enqueue(item);
                Monitor.Pulse(_items);
                return true;
            }
        }

        public T TakeFirst()
        {
            lock (_items) {
                if (_items.Count == 0) {
                    Monitor.Wait(_items, TAKE_WAIT_MS);
                }
                return _items.Count > 0 ? _items.Dequeue() : null;
            }
        }
    }
}
