using System.Collections.Generic;
using System.Linq;

namespace BELVEDOR.NotificationPlugin
{
    /// <summary>
    /// Custom implementation of the Priority_Queue.Queue class
    /// To handle TElement data type enqueue operation with multiple same priority.
    /// Same priority enqueue is not allowed in Priority_Queue.Queue class.
    /// </summary>
    public class OrderedPriorityQueue<TElement, TPriority> where TPriority : System.Enum
    {
        /// <summary>
        /// Queues are kept per priority in key order, so elements of the same priority leave in the
        /// order they were added.
        /// </summary>
        private readonly SortedDictionary<
            TPriority,
            Queue<TElement>
        > _elementsByPriority = new SortedDictionary<TPriority, Queue<TElement>>();

        /// <summary>
        /// Enqueue TElement data type with TPriority data type
        /// </summary>
        public void Enqueue(TElement element, TPriority priority)
        {
            // A priority gets its own queue the first time it is used; later enqueues with that
            // priority append to the same queue.
            if (!_elementsByPriority.TryGetValue(priority, out var queue))
            {
                queue = new Queue<TElement>();
                _elementsByPriority.Add(priority, queue);
            }

            queue.Enqueue(element);
        }

        /// <summary>
        /// Dequeue the element for the TPriority key.
        /// <para>
        /// If the TPriority key is not found it will return default value of tuple.
        /// </para>
        /// </summary>
        public (TElement Element, TPriority PriorityKey) Dequeue(TPriority priority)
        {
            // Dequeue never throws: a missing priority or an empty store gives the default tuple,
            // so callers must check the element, not catch.
            if (_elementsByPriority.Count == 0)
            {
                return default;
            }

            if (
                _elementsByPriority.TryGetValue(priority, out var queue)
                && queue.Count > 0
            )
            {
                // Only the named priority is served; this method does not fall back to a lower or
                // higher priority.
                TElement element = queue.Dequeue();
                if (queue.Count == 0)
                {
                    // Empty queues are removed so that the store holds only priorities with
                    // pending elements, which keeps the Count check above meaningful.
                    _elementsByPriority.Remove(priority);
                }

                return (element, priority);
            }

            // The default tuple also carries the default priority value, so the returned key
            // cannot tell a miss from a real entry.
            return default;
        }

        /// <summary>
        /// Getting the count of elements across all priorities
        /// </summary>
        public int Count => _elementsByPriority.Values.Sum(q => q.Count);

        /// <summary>
        /// Peeking the element with priority key
        /// <para>
        /// If the TPriority key is not found it will return default value
        /// of TElement data type.
        /// </para>
        /// </summary>
        public TElement TryPeek(TPriority priority)
        {
            // A missing priority returns default instead of throwing, as Dequeue does.
            if (
                _elementsByPriority.Count == 0
                || !_elementsByPriority.TryGetValue(priority, out var queue)
            )
            {
                return default;
            }

            if (queue.Count > 0)
            {
                return queue.Peek();
            }

            return default;
        }

        /// <summary>
        /// Check any elements in the queue
        /// </summary>
        public bool Any()
        {
            // Counts each queue rather than the key count, so an empty queue still left in the
            // store would not report elements.
            return _elementsByPriority.Values.Any(q => q.Count > 0);
        }
    }
}
