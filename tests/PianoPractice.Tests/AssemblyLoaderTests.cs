/*
 * Tests the loader that serves the embedded Midi assembly: one runs the built program under mono
 * from a temporary folder without Midi.dll, the other calls ResolveAssembly directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using Midi;
using Xunit;

namespace PianoPractice.Tests
{
    public class AssemblyLoaderTests
    {
        [Fact]
        public void ProgramStartsWithMidiOnlyEmbedded()
        {
            // The exe and what it needs, less Midi.dll, so that Midi can only come from the resource.
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                if (Path.GetFileName(file) != "Midi.dll") File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));

            var start = new ProcessStartInfo("mono", "PianoPractice.exe") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true };
            using (var program = Process.Start(start))
            {
                // A program still running after five seconds counts as started and is then killed,
                // while an early exit fails the test with its standard error as the message.
                bool exited = program.WaitForExit(5000);
                if (!exited) program.Kill();
                Assert.False(exited, program.StandardError.ReadToEnd());
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ResolveAssemblyReturnsTheLoadedOneOrNull()
        {
            var midi = typeof(Pitch).Assembly;
            // The already loaded Midi assembly comes back by its full name, and an unknown name
            // gives null, on the second call as well.
            Assert.Same(midi, Costura.AssemblyLoader.ResolveAssembly(midi.FullName));
            Assert.Null(Costura.AssemblyLoader.ResolveAssembly("NoSuchAssembly"));
            Assert.Null(Costura.AssemblyLoader.ResolveAssembly("NoSuchAssembly"));
        }
    }
}
