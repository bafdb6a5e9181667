/*
 * Holds no resources; Dispose and its empty virtual overload do nothing unless overridden.
 */
using System;

namespace Filter
{
    public class ResizeFilter : IDisposable
    {
        public ResizeFilter()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
