/*
 * Reports version details of assemblies and the running Windows system. The assembly getters read
 * the assembly that called them or, when given a path, one loaded from that file. OSVersion maps
 * the runtime's major and minor version numbers to a small enum.
 */
using System;
using System.IO;
using System.Reflection;

namespace MeltaFen.Environment
{
    public class Info
    {
        public enum OS
        {
            WinXP,
            Win7,
            Win8,
            Unknow
        };

        public static string AssemblyVersion
        {
            get
            { 
                return Assembly.GetCallingAssembly().GetName().Version.ToString();
            }
        }

        public static string GetAssemblyVersion(string path = null)
        {
            // With no path this reports the caller's assembly, not this library; with a path,
            // LoadFile expects an absolute path.
            if (path == null) return Assembly.GetCallingAssembly().GetName().Version.ToString();

            return Assembly.LoadFile(path).GetName().Version.ToString();
        }

        public static int BuildNumber
        {
            get
            {
                return Assembly.GetCallingAssembly().GetName().Version.Build;
            }
        }

        public static int GetBuildNumber(string path = null)
        {
            if (path == null) return Assembly.GetCallingAssembly().GetName().Version.Build;

            return Assembly.LoadFile(path).GetName().Version.Build;
        }

        public static string GetDirectory()
        {
            // Location is the assembly file's path, so Parent is its folder.
            return new DirectoryInfo(Assembly.GetCallingAssembly().Location).Parent.FullName;
        }

        public static string OSVersionString
        {
            get
            {
                return System.Environment.OSVersion.VersionString;
            }
        }

        public static OS OSVersion
        {
            get
            {
                Version objVersion = System.Environment.OSVersion.Version;
                // Only 5.1, 6.1 and 6.2 are matched; 6.0 or 10.0 give Unknow.
                if (objVersion.Major == 6 && objVersion.Minor == 1)
                    return OS.Win7;
                if (objVersion.Major == 5 && objVersion.Minor == 1)
                    return OS.WinXP;
                if (objVersion.Major == 6 && objVersion.Minor == 2)
                    return OS.Win8;
                return OS.Unknow;
            }
        }
    }
}
