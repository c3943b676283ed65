/*
 * A factory that produces ICsvWriter instances, which callers then initialise and dispose.
 */
using Pribevel.Utils.IO;

namespace Pribevel.Utils.Services
{
    public interface ICsvWriterService
    {
        ICsvWriter Create();
    }
}
