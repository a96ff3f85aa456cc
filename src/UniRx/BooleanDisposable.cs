using System;

namespace UniRx
{
    /// <summary>
    /// Represents a disposable that only records whether it has been disposed.
    /// </summary>
    public sealed class BooleanDisposable : System.IDisposable, ICancelable
    {
        public BooleanDisposable()
        {
        }

        /// <summary>
        /// Lets a caller create an instance that already reports disposed.
        /// </summary>
        internal BooleanDisposable(bool isDisposed)
        {
            IsDisposed = isDisposed;
        }


        /// <summary>
        /// Gets a value indicating whether the object is disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Marks the instance as disposed.
        /// </summary>
        public void Dispose()
        {
            // Dispose can be called any number of times; it only sets the flag and releases
            // nothing.
            if (!IsDisposed)
            {
                IsDisposed = true;
            }
        }
    }
}
