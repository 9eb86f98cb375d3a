using System;
using System.Globalization;
using System.IO;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One run of the start program in-process, on its own save folder.
    /// </summary>
    public class Session
    {
        public readonly string SaveFolder;

        public Session(Action<HostSettings> configure = null)
        {
            SaveFolder = Path.Combine(Path.GetTempPath(), "rally-tests", Guid.NewGuid().ToString("N"));
            var settings = new HostSettings { SaveFolder = SaveFolder };
            if (configure != null) configure(settings);
            Host.Start(settings, TextWriter.Null);
        }

        public string Do(params string[] lines)
        {
            var output = new StringWriter();
            foreach (var line in lines)
                Host.Execute(line, output);
            return output.ToString();
        }

        /// <summary>
        /// Runs f as on a device whose locale is culture.
        /// </summary>
        public static T InCulture<T>(string culture, Func<T> f)
        {
            var was = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            try { return f(); }
            finally { CultureInfo.CurrentCulture = was; }
        }

        /// <summary>
        /// From the splash to chapter 1's track list.
        /// </summary>
        public string ToTrackList()
        {
            return Do("wait 2.5", "click Play", "click Chapter1", "wait 0.5", "screen");
        }
    }
}
