/*
 * Registered through the assembly Dependency attribute. It copies a stream into a file under the
 * local application data folder, which it creates when absent, and returns the file's full path.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Dependency(typeof(AlteTix.Interfaces.LocalFileProvider))]

namespace AlteTix.Interfaces
{
    public class LocalFileProvider : ILocalFileProvider
    {
        public async Task<string> SaveFileToDisk(Stream stream, string fileName)
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            var path = Path.Combine(folder, fileName);
            // File.Create overwrites any file with the same name.
            using (var file = File.Create(path))
            {
                await stream.CopyToAsync(file);
            }
            return path;
        }
    }
}
