// Stands in for the phone's platform layer: the launch (Setup, then the user's input on stdin).
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ixvabex.Host
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            SynchronizationContext.SetSynchronizationContext(new HostSynchronizationContext());
            HostSetup.Initialize();
            // As the phone activates the app after launching it (iOS AppDelegate.OnActivated):
            // sync, alerts and settings start, and the PIN lock shows when it is on.
            MvvmCross.Mvx.IoCProvider.Resolve<Ixvabex.Mobile.Core.Services.AppService>().Resume();
            Console.WriteLine(HostCommands.Help);
            while (true)
            {
                await Task.Delay(200);
                Console.Write($"{HostSetup.Presenter.Current?.GetType().Name}> ");
                var line = Console.ReadLine();
                if (line == null)
                {
                    break;
                }
                if (Console.IsInputRedirected)
                {
                    Console.WriteLine(line);
                }
                if (!await HostCommands.Execute(line))
                {
                    break;
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// Runs continuations on the thread pool, as the default does, but prints what an async void
    /// method throws (lifecycle calls, handlers) instead of ending the program.
    /// </summary>
    public class HostSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                SetSynchronizationContext(this);
                try
                {
                    d(state);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[error] {ex}");
                }
            });
        }

        public override SynchronizationContext CreateCopy() => this;
    }
}
