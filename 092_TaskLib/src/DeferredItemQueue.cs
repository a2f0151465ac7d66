/*
 * Thread-safe linked list of deferred items, with every operation under one lock.
 * DequeueReadyTasks takes out all ready items at once in insertion order and leaves the rest in
 * place.
 */
using System.Collections.Generic;
using TaskLib.Collections;

namespace TaskLib
{
	public class DeferredItemQueue<T> where T : IDeferred
	{
        #region Fields
        private LinkedList<T> _q = new LinkedList<T>();
        private object _lockerObj = new object();
        #endregion


        #region Public Methods
        public void Enqueue(T task)
        {
            lock (_lockerObj)
            {
                _q.AddLast(task);
            }
        }
        
        /// <summary>
        /// Walks the whole list once, unlinking each ready node and moving on to the next. Items
        /// that are not ready keep their relative order.
        /// </summary>
        public IEnumerable<T> DequeueReadyTasks()
        {
            lock (_lockerObj)
            {
                // The result is built as a list while the lock is held and returned complete, so
                // callers can use it after the lock is released.
                List<T> res = new List<T>();
                var c = _q.First;
                while (c != null)
                {
                    if (c.Value.IsReady)
                    {
                        res.Add(c.Value);                        
                        // The next node is saved before Remove, because the removed node no longer
                        // links to the rest of the list.
                        var next = c.Next;
                        _q.Remove(c);
                        c = next;
                    }
                    else
                        c = c.Next;
                }   

                return res;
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

        internal void RemoveItem(T task)
        {
            lock (_lockerObj)
            {
                // LinkedList.Remove(T) removes only the first item that is equal by Equals.
                _q.Remove(task);
            }
        }
        #endregion
	}
}
