using System;
using System.IO;
using Xunit;

// Common_SQLite and the Profile.config readers use the current directory, so no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartFlow.Tests
{
    /// <summary>
    /// Makes a new folder and makes it the current directory; the program builds its paths from it with a
    /// backslash, which on Linux names a file beside the folder, so the parent is new too.
    /// </summary>
    public abstract class TempFolder : IDisposable
    {
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "smartflow-" + Guid.NewGuid().ToString("N"));
        protected readonly string Work;
        private readonly string previous = Directory.GetCurrentDirectory();

        protected TempFolder()
        {
            Work = Path.Combine(Root, "work");
            Directory.CreateDirectory(Work);
            Directory.SetCurrentDirectory(Work);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(Root, true);
        }
    }
}
