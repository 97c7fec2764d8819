// Stand-in for the host platform's non-visual helpers: debugging output, paths, files, command line, dispatcher, licence, constants.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace NationalInstruments.VeriStand.CommonUI
{
    public static class PathUtilities
    {
        public static string Combine(string first, string second)
        {
            return Path.Combine(first, second).Replace('\\', Path.DirectorySeparatorChar);
        }
    }

    public static class DirectoryUtilities
    {
        public static string InstallationDirectory
        {
            get { return AppContext.BaseDirectory; }
        }

        public static string CommonApplicationData
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); }
        }

        public static string[] SearchFiles(string directory, string extension, bool recursive)
        {
            return Directory.GetFiles(directory, "*." + extension, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }
    }

    public static class FileUtilities
    {
        public static bool IsValidFileName(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && name.IndexOf('\\') < 0;
        }
    }

    /// <summary>
    /// The command line: "Key=Value" arguments (a key is a plain word, compared without case, e.g. Gateway=host
    /// SDFPath=/path/system.nivssdf; a key with an empty value is not valid), and any other argument is a value without a key (e.g. a document path).
    /// </summary>
    public static class EnvironmentUtilities
    {
        public static bool IsValidCommandLineArgumentKey(string key)
        {
            return !string.IsNullOrWhiteSpace(GetCommandLineArgumentValueFromKey(key));
        }

        public static string GetCommandLineArgumentValueFromKey(string key)
        {
            return Arguments().Where(arg => string.Equals(KeyOf(arg), key, StringComparison.OrdinalIgnoreCase))
                .Select(arg => arg.Substring(key.Length + 1)).FirstOrDefault();
        }

        public static IEnumerable<string> GetCommandLineArgumentValuesWithoutAKey()
        {
            return Arguments().Where(arg => KeyOf(arg) == null);
        }

        private static IEnumerable<string> Arguments()
        {
            return Environment.GetCommandLineArgs().Skip(1);
        }

        private static string KeyOf(string argument)
        {
            int split = argument.IndexOf('=');
            return split > 0 && argument.Take(split).All(char.IsLetterOrDigit) ? argument.Substring(0, split) : null;
        }
    }

    public static class ScreenDispatcher
    {
        /// <summary>Lets the dispatcher handle pending work; without a loaded WPF (no UI) there is nothing to do.</summary>
        public static void DoEvents()
        {
            if (AppDomain.CurrentDomain.GetAssemblies().Any(assembly => assembly.GetName().Name == "PresentationFramework"))
            {
                Pump();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Pump()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }
    }

    public enum LicenseType
    {
        StimulusGenerationSpe,
        StimulusProfileEditor
    }

    /// <summary>Stand-in for a licence server: it always refuses.</summary>
    public static class LicenseUtilities
    {
        public static bool HaveLicense(LicenseType license)
        {
            return false;
        }
    }

    public static class Constants
    {
        public const string nivsseqFileExtension = ".nivsseq";
        public const string csvFileExtension = ".csv";
    }

    public static class EnumUtils
    {
        /// <summary>The value's [Description] text, or its name.</summary>
        public static string StringValueOf(Enum value)
        {
            var description = (DescriptionAttribute)Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()), typeof(DescriptionAttribute));
            return description == null ? value.ToString() : description.Description;
        }
    }

    public static class CurrentCultureInfo
    {
        public static CultureInfo GetActiveUICulture()
        {
            return CultureInfo.CurrentUICulture;
        }
    }
}

namespace NationalInstruments.VeriStand.Internal
{
    public static class Debugging
    {
        public static void Print2Screen(string text)
        {
            System.Diagnostics.Debug.WriteLine(text);
        }
    }
}
