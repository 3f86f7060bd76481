using System;
using System.Runtime.InteropServices;

namespace TrackIt.Core.Utilities.Common
{
    /// <summary>
    /// Holds an object of a COM library and releases it when disposed.
    /// </summary>
    public class ComObjectWrapper<T> : IDisposable
    {
        private T instance;

        public ComObjectWrapper(T instance)
        {
            this.instance = instance;
        }

        public T GetObject()
        {
            return this.instance;
        }

        public void Dispose()
        {
            if (this.instance != null && Marshal.IsComObject(this.instance))
                Marshal.ReleaseComObject(this.instance);
            this.instance = default(T);
        }
    }

    public static class ComObjectWrapper
    {
        public static ComObjectWrapper<T> Wrap<T>(T instance)
        {
            return new ComObjectWrapper<T>(instance);
        }

        /// <summary>
        /// Creates the object, hands it to the action and releases it.
        /// </summary>
        public static void Do<T>(Action<T> action) where T : new()
        {
            using (var wrapper = Wrap(new T()))
                action(wrapper.GetObject());
        }
    }
}
