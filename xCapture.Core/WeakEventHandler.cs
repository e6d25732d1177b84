using System;
using System.Reflection;

namespace xCapture.Core
{
    public sealed class WeakEventHandler<TEventArgs> where TEventArgs : EventArgs 
    {
        private readonly WeakReference _targetReference;
        private readonly MethodInfo _method;

        /// <summary>
        /// The target is held weakly so a subscription does not keep the subscriber alive; the
        /// delegate itself is not stored.
        /// </summary>
        public WeakEventHandler(EventHandler<TEventArgs> callback)
        {
            // Save the MethodInfo for the callback.
            _method = callback.Method;

            // Save a WeakReference to the callbacks target, 
            // This can be null if it is a static method.
            _targetReference = new WeakReference(callback.Target, true);
        }

        public void Handler(object sender, TEventArgs e)
        {
            object target = _targetReference.Target;

            // Only invoke the callback while its target is still alive; a static method has none.
            if (target != null || _method.IsStatic)
            {
                // The delegate is rebuilt on every raise from the stored method and the live
                // target.
                Action<object, TEventArgs> callback =
                    (Action<object, TEventArgs>)
                    Delegate.CreateDelegate(typeof(Action<object, TEventArgs>),
                                            target, _method,
                                            true);
                if (callback != null)
                {
                    callback(sender, e);
                }
            }
        }
    }
}
