/*
 * Contract for saving a stream to a named file and returning its path.
 */
using System.IO;
using System.Threading.Tasks;

namespace AlteTix.Interfaces
{
    public interface ILocalFileProvider
    {
        Task<string> SaveFileToDisk(Stream stream, string fileName);
    }
}
