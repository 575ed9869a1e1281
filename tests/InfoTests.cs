/*
 * Checks that the version, build, directory and OS helpers report the calling assembly's values,
 * or those of the assembly at a given path. Each test compares them against reflection and
 * System.Environment readings.
 */
using System;
using System.IO;
using MeltaFen.Environment;
using Xunit;

namespace MeltaFen.Tests
{
    public class InfoTests
    {
        // The project file sets this test assembly's version to 2.3.4.5.
        private static readonly string otherFile = typeof(FactAttribute).Assembly.Location;

        [Fact]
        public void AssemblyVersion_IsCallersVersion_OrThatOfFileAtPath()
        {
            Assert.Equal("2.3.4.5", Info.AssemblyVersion);
            Assert.Equal("2.3.4.5", Info.GetAssemblyVersion());
            Assert.Equal(typeof(FactAttribute).Assembly.GetName().Version.ToString(), Info.GetAssemblyVersion(otherFile));
        }

        [Fact]
        public void BuildNumber_IsCallersBuild_OrThatOfFileAtPath()
        {
            Assert.Equal(4, Info.BuildNumber);
            Assert.Equal(4, Info.GetBuildNumber());
            Assert.Equal(typeof(FactAttribute).Assembly.GetName().Version.Build, Info.GetBuildNumber(otherFile));
        }

        [Fact]
        public void GetDirectory_IsFolderOfCallingAssembly()
        {
            Assert.Equal(Path.GetDirectoryName(typeof(InfoTests).Assembly.Location), Info.GetDirectory());
        }

        [Fact]
        public void OSVersion_NamesWindowsVersionOfOSVersionNumber()
        {
            Version v = System.Environment.OSVersion.Version;
            // Major and minor 5.1, 6.1 and 6.2 map to WinXP, Win7 and Win8, and every other pair
            // maps to Unknow.
            Info.OS expected = (v.Major, v.Minor) switch
            {
                (5, 1) => Info.OS.WinXP,
                (6, 1) => Info.OS.Win7,
                (6, 2) => Info.OS.Win8,
                _ => Info.OS.Unknow
            };
            Assert.Equal(expected, Info.OSVersion);
            Assert.Equal(System.Environment.OSVersion.VersionString, Info.OSVersionString);
        }
    }
}
