/*
 * Helpers that run a delegate through a SynchronizationContext, either waiting for it with Send or
 * queuing it with Post. When no context is given, the delegate runs directly on the calling
 * thread. The predicate overloads decide whether the call happens at all, and the posted variant
 * can check the predicate again when the queued delegate finally runs.
 */
namespace Ellavan.Spa.Common
{
    using System;
    using System.Threading;

    /// <summary>
    /// Provides an API for interaction with user interface.
    /// </summary>
    public static class ThreadUtils
    {
        public static void SendAction([NotNull] Action action, SynchronizationContext context)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            if (context != null) 
            {
                // Send waits for the context to run the action before returning.
                context.Send(a => action(), null);
            }
            else
            {
                action();
            }
        }

        public static void SendAction([NotNull] Action action, bool predicate, SynchronizationContext context)
        {
            // action is checked even when predicate is false, so a null action throws in either
            // case.
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            if (predicate)
            {
                ThreadUtils.SendAction(action, context);
            }
        }

        public static void PostAction([NotNull] Action action, SynchronizationContext context)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            if (context != null) 
            {
                // Post queues the action and returns at once. With a null context the action runs
                // inline, and any exception it throws reaches the caller.
                context.Post(a => action(), null);
            }
            else
            {
                action();
            }
        }

        public static void PostAction(
            [NotNull] Action action,
            [NotNull] Func<bool> predicate,
            SynchronizationContext context,
            bool checkPredicateInSyncContext = true)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            if (predicate == null)
            {
                throw new ArgumentNullException("predicate");
            }

            // A false result here means nothing is posted.
            if (predicate())
            {
                // Predicate should be checked outside of the Sync Context before the passing.
                if (checkPredicateInSyncContext) 
                {
                    // The posted wrapper evaluates the predicate again when the context runs it,
                    // so a condition that turned false while queued stops the action. With a null
                    // context, both checks run back to back on the calling thread.
                    ThreadUtils.PostAction(() =>
                        {
                            if (predicate())
                            {
                                action();
                            }
                        }, context);
                        
                }
                else
                {
                    ThreadUtils.PostAction(action, context);
                }
            }
        }
    }
}
