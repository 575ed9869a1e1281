using System;
using System.IO;
using MeltaFen.Environment;
using Xunit;

namespace MeltaFen.Tests
{
    public class InfoTests
    {
        [Fact]
        public void GetDirectory_IsFolderOfCallingAssembly()
        {
            Assert.Equal(Path.GetDirectoryName(typeof(InfoTests).Assembly.Location), Info.GetDirectory());
        }

        [Fact]
        public void OSVersion_NamesWindowsVersionOfOSVersionNumber()
        {
            Version v = System.Environment.OSVersion.Version;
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
