using System;
using System.IO;

using Xunit;

// The engine file is named by one environment variable for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Writes an engine file for the engine stand-in and points it there.
    /// </summary>
    internal static class EngineFile
    {
        public static string Use(params string[] lines)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            if (lines.Length > 0)
            {
                File.WriteAllLines(path, lines);
            }

            Environment.SetEnvironmentVariable("EYE_TRACKING_ENGINE", path);
            return path;
        }
    }
}
