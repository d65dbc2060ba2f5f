/*
 * Checks that Executable.Create builds a job from an assembly-qualified type name, a user ID and a
 * settings dictionary, that Run can read those values, and that the public Dispose reaches the
 * Dispose(bool) override with disposing set to true.
 */
using System.Collections.Generic;
using Lannera.Afx.Services;
using Xunit;

namespace Lannera.Afx.Tests
{
    public class ExecutableTests
    {
        public class GreetingJob : Executable
        {
            public bool Disposed;

            public override void Run()
            {
                // With the test's greeting setting and user 7, this yields "hello user 7".
                TraceInfo = Settings["greeting"] + " user " + UserID;
            }

            protected override void Dispose(bool disposing)
            {
                Disposed = disposing;
                base.Dispose(disposing);
            }
        }

        [Fact]
        public void CreatedJobRunsWithItsSettingsAndIsDisposed()
        {
            var settings = new Dictionary<string, string> { { "greeting", "hello" } };
            var job = Executable.Create(typeof(GreetingJob).AssemblyQualifiedName, 7, settings);

            job.Run();
            job.Dispose();

            Assert.Equal("hello user 7", job.TraceInfo);
            Assert.True(((GreetingJob)job).Disposed);
        }
    }
}
