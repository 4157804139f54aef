using System.Collections.Generic;
using System.Threading;

namespace IxteTo.Common
{
    // bounded queue: Dequeue waits for an item (a null item wakes the waiter too), Enqueue waits for room
    public class BlockingQueue
    {
        private readonly Queue<object> m_items = new Queue<object>();
        private readonly int m_capacity;

        public BlockingQueue(int capacity)
        {
            m_capacity = capacity;
        }

        public void Enqueue(object item)
        {
            lock (m_items)
            {
                while (m_items.Count >= m_capacity)
                    Monitor.Wait(m_items);
                m_items.Enqueue(item);
                Monitor.PulseAll(m_items);
            }
        }

        public object Dequeue()
        {
            lock (m_items)
            {
                while (m_items.Count == 0)
                    Monitor.Wait(m_items);
                object item = m_items.Dequeue();
                Monitor.PulseAll(m_items);
                return item;
            }
        }
    }
}
