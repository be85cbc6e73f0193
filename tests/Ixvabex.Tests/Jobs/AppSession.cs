using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixvabex.Host;
using Ixvabex.Mobile.Core.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixvabex.Tests.Jobs
{
    /// <summary>
    /// The program as it starts: the local API server on a free port of 127.0.0.1, a new store in a
    /// temporary folder, and the host's Setup (App.Initialize + AppStart). Tests drive the view
    /// models as their views do.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        private readonly Process _server;

        public string BaseUrl { get; }
        public string DataDir { get; }
        public HttpClient Http { get; } = new HttpClient();

        public HostPresenter Presenter => HostSetup.Presenter;

        private AppSession(Process server, string baseUrl, string dataDir)
        {
            _server = server;
            BaseUrl = baseUrl;
            DataDir = dataDir;
            Http.BaseAddress = new Uri(baseUrl + "/");
        }

        /// <summary>
        /// Starts the server (with its seed, or the seed changed by <paramref name="editSeed"/>) and
        /// the app. <paramref name="dialogAnswers"/> are the lines the console dialogs read.
        /// </summary>
        public static async Task<AppSession> StartAsync(string dialogAnswers = "", Action<JObject> editSeed = null)
        {
            var dataDir = Path.Combine(Path.GetTempPath(), "ixvabex-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataDir);
            var serverDll = Path.Combine(AppContext.BaseDirectory, "ApiServer.dll");
            var seed = Path.Combine(AppContext.BaseDirectory, "seed.json");
            if (editSeed != null)
            {
                var json = JObject.Parse(File.ReadAllText(seed));
                editSeed(json);
                seed = Path.Combine(dataDir, "seed.json");
                File.WriteAllText(seed, json.ToString());
            }

            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            foreach (var arg in new[] { serverDll, "--urls", "http://127.0.0.1:0", "--seed", seed })
                info.ArgumentList.Add(arg);
            var server = Process.Start(info);
            var listening = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            server.OutputDataReceived += (s, e) =>
            {
                var at = e.Data?.IndexOf("Now listening on: ", StringComparison.Ordinal) ?? -1;
                if (at >= 0) listening.TrySetResult(e.Data.Substring(at + 18).Trim());
            };
            server.ErrorDataReceived += (s, e) => { };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            if (await Task.WhenAny(listening.Task, Task.Delay(30000)) != listening.Task)
            {
                server.Kill(true);
                throw new TimeoutException("the API server did not start");
            }

            Environment.SetEnvironmentVariable("IXVABEX_DATA_DIR", dataDir);
            Environment.SetEnvironmentVariable("IXVABEX_API_BASE_URL", listening.Task.Result);
            var session = new AppSession(server, listening.Task.Result, dataDir);
            // As the host program: what an async void handler throws is printed, not fatal.
            SynchronizationContext.SetSynchronizationContext(new HostSynchronizationContext());
            HostSetup.Initialize(new StringReader(dialogAnswers));
            return session;
        }

        public T Current<T>() where T : class => Presenter.Current as T;

        /// <summary>Waits until the screen on top is a <typeparamref name="T"/>.</summary>
        public async Task<T> WaitFor<T>(int timeoutMs = 15000) where T : class
        {
            await Until(() => Presenter.Current is T, timeoutMs, "screen " + typeof(T).Name + ", on " + Presenter.Current?.GetType().Name);
            return (T)Presenter.Current;
        }

        public static async Task Until(Func<bool> condition, int timeoutMs = 15000, string what = "condition")
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs) throw new TimeoutException("waited for " + what);
                await Task.Delay(50);
            }
        }

        /// <summary>Sets a bound property, private setters included, as a two-way binding does.</summary>
        public static void Set(object viewModel, string property, object value) =>
            viewModel.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(viewModel, value);

        /// <summary>Runs a bound command and waits for it when it is async.</summary>
        public static async Task Run(ICommand command, object parameter = null)
        {
            if (command is IMvxAsyncCommand asyncCommand)
                await asyncCommand.ExecuteAsync(parameter);
            else
                command.Execute(parameter);
        }

        /// <summary>What the device stand-ins print (share sheet, alerts) while the action runs.</summary>
        public static async Task<string> ConsoleOf(Func<Task> action)
        {
            var old = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(writer));
            try
            {
                await action();
            }
            finally
            {
                Console.SetOut(old);
            }
            return writer.ToString();
        }

        /// <summary>What the server holds in a collection (its debug endpoint).</summary>
        public async Task<JArray> ServerStore(string collection) =>
            JArray.Parse(await Http.GetStringAsync("debug/store/" + collection));

        public AppService App => Mvx.IoCProvider.Resolve<AppService>();

        /// <summary>
        /// Signs the seed coach in through the sign-in, terms and PIN screens, up to the main tabs.
        /// </summary>
        public async Task SignInAsync(string email = "coach@example.com", string password = "Passw0rd!")
        {
            var login = await WaitFor<Mobile.Core.ViewModels.LoginViewModel>();
            Set(login, "Email", email);
            Set(login, "Password", password);
            await Run(login.AuthenticateCommand);
            var terms = await WaitFor<Mobile.Core.ViewModels.TermsViewModel>();
            await Run(terms.AgreeCommand);
            await Until(() => Presenter.Current is Mobile.Core.ViewModels.PasscodeAnnouncementViewModel || Presenter.TabHost != null);
            if (Presenter.Current is Mobile.Core.ViewModels.PasscodeAnnouncementViewModel announcement)
            {
                await Run(announcement.SetupCommand);
                var passcode = await WaitFor<Mobile.Core.ViewModels.PasscodeViewModel>();
                for (var i = 0; i < 12; i++) await Run(passcode.KeyOneCommand);
            }
            await Until(() => Presenter.TabHost != null, 15000, "the main tabs");
            await Until(() => App.IsFirstSyncComplete, 15000, "the first sync");
        }

        public void Dispose()
        {
            try
            {
                App.StopSync();
                App.StopAlerts();
                Mvx.IoCProvider.Resolve<SettingsService>().Stop();
            }
            catch (Exception) { }
            try { _server.Kill(true); } catch (Exception) { }
            _server.Dispose();
            Http.Dispose();
        }
    }
}
