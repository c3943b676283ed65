using Pribevel.Mobile.Core.Helper;
using Pribevel.Utils.IO;
using Pribevel.Utils.Services;

namespace Pribevel.Mobile.Core.Services
{
    /// <summary>
    /// Hands out a new CSV writer for each file written.
    /// </summary>
    public class CsvWriterService : ICsvWriterService
    {
        public ICsvWriter Create()
        {
            return new CsvHelperWriter();
        }
    }
}
