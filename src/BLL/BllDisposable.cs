using System;

namespace BLL
{
    /// <summary>
    /// Base class of the business-layer classes.
    /// </summary>
    public class BllDisposable : IDisposable
    {
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
