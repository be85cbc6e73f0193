// Stand-in for Microsoft.AppCenter.Crashes (not served here): a tracked error is one line on stderr.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var details = properties == null || properties.Count == 0
                ? string.Empty
                : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
            Console.Error.WriteLine($"[Crashes] {exception?.GetType().Name}: {exception?.Message}{details}".Replace(Environment.NewLine, " "));
        }
    }
}
