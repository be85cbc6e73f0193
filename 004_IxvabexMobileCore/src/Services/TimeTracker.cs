/*
 * Static helper whose logging method takes a logger and a message, plus the caller's member name,
 * file path and line number filled in at the call site. The method body is empty.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using Ixvabex.Mobile.Core.Models;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.Core.Services
{
    public static class TimeTracker
    {
        public static void LogDateAndLineNumber(ILogger Log, string message = "",
            [CallerMemberName] string callingMethod = "",
            [CallerFilePath] string callingFilePath = "",
            [CallerLineNumber] int callingLineNumber = 0)
        {
        }
    }
}
