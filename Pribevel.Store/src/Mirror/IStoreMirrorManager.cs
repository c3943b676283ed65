/*
 * Mirrors the store for a MirrorContext, with a settable ExportPath; disposable.
 */
using System;
using System.Threading.Tasks;

namespace Pribevel.Store.Mirror
{
    public interface IStoreMirrorManager : IDisposable
    {
        string ExportPath { get; set; }

        Task MirrorAsync(MirrorContext mirrorContext);

    }
}
