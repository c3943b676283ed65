/*
 * Extends the generic camera contract with a directory for saved scan files and a background-scan
 * operation.
 */
namespace Pribevel.Cameras.NeoSpectra
{
    using Pribevel.Cameras.Multiview;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    public interface ISpectraCamera : ICamera
    {
        string SaveDirectory { get; set; }
        Task TakeBackgroundScan(List<ICameraSensor> sensors = null, CancellationToken ct = default);
    }
}
