/*
 * These tests run the toggler program through its assembly entry point against a temporary engine
 * file. EngineFile.Use writes the file and names it in an environment variable, the run edits it,
 * and the test reads it back. Only an exact "SCM" argument flips the eye tracking setting and
 * keeps every other line. A missing file stays missing, and one toggler instance allows just one
 * Run.
 */
using System;
using System.IO;

using EnableDisableEyeTracking;

using Xunit;

namespace Tests
{
    public class EnableDisableEyeTrackingTests
    {
        private static void Start(params string[] args)
        {
            // The static entry point takes a null target, and args is wrapped in an object array
            // so that the whole string array is passed as one parameter.
            typeof(EyeTrackingEnabledDisabledToggler).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        [Fact]
        public void ScmFlipsTheEngineSettingInItsFile()
        {
            var path = EngineFile.Use("# engine", "global.eyeTrackingEnabled=True", "user.profileName=Ann");

            Start("SCM");
            Assert.Equal(new[] { "# engine", "global.eyeTrackingEnabled=False", "user.profileName=Ann" }, File.ReadAllLines(path));

            Start("SCM");
            Assert.Equal("global.eyeTrackingEnabled=True", File.ReadAllLines(path)[1]);
        }

        [Fact]
        public void OtherArgumentsLeaveTheFileAsItWas()
        {
            var path = EngineFile.Use("global.eyeTrackingEnabled=True");

            // The match is case-sensitive, so lower-case "scm" changes nothing, and neither does a
            // run with no arguments.
            Start("scm");
            Start();

            Assert.Equal(new[] { "global.eyeTrackingEnabled=True" }, File.ReadAllLines(path));
        }

        [Fact]
        public void WithoutAnEngineTheRunEndsAndWritesNothing()
        {
            // With no lines, Use sets the variable but writes no file.
            var path = EngineFile.Use();

            Start("SCM");

            Assert.False(File.Exists(path));
        }

        [Fact]
        public void ASecondRunThrows()
        {
            EngineFile.Use("global.eyeTrackingEnabled=True");
            using (var toggler = new EyeTrackingEnabledDisabledToggler())
            {
                // The first Run on the instance succeeds, and the second on the same instance
                // throws.
                toggler.Run();
                Assert.Throws<InvalidOperationException>(() => toggler.Run());
            }
        }
    }
}
