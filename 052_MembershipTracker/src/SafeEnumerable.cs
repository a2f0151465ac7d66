/*
 * Wraps a non-generic enumerator as IEnumerable<T0>. Any exception from MoveNext or from the cast
 * of Current goes to the handler, and the loop then carries on with the next item instead of
 * ending.
 */
using System;
using System.Collections;
using System.Collections.Generic;

internal sealed class SafeEnumerable<T0> : System.Collections.Generic.IEnumerable<T0>, System.Collections.IEnumerable {
    private readonly System.Collections.IEnumerator enumerator;
    private readonly System.Action<System.Exception> errorHandler;

    public SafeEnumerable(System.Collections.IEnumerator source, System.Action<System.Exception> onError) {
        enumerator = source;
        errorHandler = onError;
    }

    /// <summary>
    /// The stored enumerator is shared and never reset, so a second enumeration resumes where the
    /// first stopped. An item whose cast fails is skipped.
    /// </summary>
    public System.Collections.Generic.IEnumerator<T0> GetEnumerator() {
        T0 current = default(T0);
        while (true) {
            bool hasValue = false;
            try {
                if (!enumerator.MoveNext()) {
                    yield break;
                }

                current = (T0)enumerator.Current;
                hasValue = true;
            } catch (System.Exception error) {
                errorHandler(error);
            }

            // hasValue stays false when the try block threw, so nothing is yielded for that step.
            if (hasValue) {
                yield return current;
            }
        }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
        return GetEnumerator();
    }
}
