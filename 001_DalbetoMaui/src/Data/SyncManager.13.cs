using System;

namespace Dalbeto.Maui.Data
{
    /// <summary>
    /// Manages the synchronization of data.
    /// </summary>
    public partial class SyncManager : IDisposable
    {
    }
}
