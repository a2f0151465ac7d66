/*
 * Thread-safe list used as a queue, with every operation under one lock. Plain Enqueue puts an
 * item at the front, so it is dequeued next. EnqueueUniq first drops any equal items and then
 * appends at the back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TaskLib.Collections
{
    public class UniqueItemQueue<T> where T : class
    {
        private readonly object _lockerObj = new object();

        private readonly List<T> _q = new List<T>();

        public UniqueItemQueue()
        {
        }

        public void EnqueueUniq(T task)
        {
            lock (_lockerObj)
            {
                // Equality follows the item's Equals, so a matching item already queued loses its
                // place and the new instance goes to the end.
                _q.RemoveAll(t => t.Equals(task));
                _q.Insert(_q.Count, task);
            }
        }

        public void Enqueue(T task)
        {
            lock (_lockerObj)
            {
                // Inserting at the front means the most recently enqueued item is dequeued first.
                _q.Insert(0, task);
            }
        }

        public T Dequeue()
        {
            lock (_lockerObj)
            {
                // An empty queue returns null rather than throwing; the class constraint on T
                // allows this.
                if (_q.Count == 0)
                    return null;
                else
                {
                    T tsk = _q[0];
                    _q.RemoveAt(0);
                    return tsk;
                }
            }
        }

        public int Count
        {
            get 
            {
                lock (_lockerObj)
                {
                    return _q.Count;
                }
            }
        }

        public void Remove(T task)
        {
            lock (_lockerObj)
            {
                // Removes every item equal to the argument, not just the first one.
                _q.RemoveAll(t => t.Equals(task));
            }
        }

    }
    
}
