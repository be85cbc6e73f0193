// Stands in for the phone's platform layer: the view presenter, printing each screen and making the
// lifecycle calls its view would make.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixvabex.Mobile.Core.ViewModels;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;

namespace Ixvabex.Host
{
    public class HostPresenter : IMvxViewPresenter
    {
        private readonly object _lock = new object();
        private bool _collectingTabs;

        /// <summary>
        /// The shown screens, root first.
        /// </summary>
        public List<IMvxViewModel> Stack { get; } = new List<IMvxViewModel>();

        /// <summary>
        /// The tabs of the tab screen (MainTabViewModel) in the stack, if any.
        /// </summary>
        public List<IMvxViewModel> Tabs { get; } = new List<IMvxViewModel>();

        public int SelectedTab { get; private set; } = -1;

        public IMvxViewModel TabHost { get; private set; }

        /// <summary>
        /// The screen on top; on the tab screen, its selected tab.
        /// </summary>
        public IMvxViewModel Current
        {
            get
            {
                lock (_lock)
                {
                    var top = Stack.LastOrDefault();
                    return top != null && top == TabHost && SelectedTab >= 0 ? Tabs[SelectedTab] : top;
                }
            }
        }

        public async Task<bool> Show(MvxViewModelRequest request)
        {
            var viewModel = ((MvxViewModelInstanceRequest)request).ViewModelInstance;
            var values = request.PresentationValues ?? new Dictionary<string, string>();
            values.TryGetValue("NavigationModeKey", out var navigationMode);
            values.TryGetValue("TransitionModeKey", out var transitionMode);

            // While the tab screen runs ShowInitialViewModelsCommand, plain navigations become its tabs.
            if (_collectingTabs && values.Count == 0)
            {
                int index;
                lock (_lock)
                {
                    Tabs.Add(viewModel);
                    index = Tabs.Count - 1;
                }
                Console.WriteLine($"== tab {index}: {viewModel.GetType().Name}");
                viewModel.ViewCreated();
                if (index == 0)
                {
                    SelectTab(0);
                }
                return true;
            }

            if (navigationMode == "NavigationModeClearStack" || (transitionMode ?? "").StartsWith("TransitionModeSetRootViewController"))
            {
                CloseAll();
            }
            else
            {
                HideTop();
            }
            lock (_lock)
            {
                Stack.Add(viewModel);
            }
            Console.WriteLine($"== {viewModel.GetType().Name}");
            viewModel.ViewCreated();
            viewModel.ViewAppearing();
            if (viewModel is MainTabViewModel mainTab)
            {
                // As the iOS tab bar: ViewWillAppear opens the tabs, ViewDidAppear checks where to send the user.
                TabHost = mainTab;
                _collectingTabs = true;
                try
                {
                    await mainTab.ShowInitialViewModelsCommand.ExecuteAsync();
                }
                finally
                {
                    _collectingTabs = false;
                }
                await mainTab.SendToLoginPage();
            }
            viewModel.ViewAppeared();
            return true;
        }

        public Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            if (hint is MvxClosePresentationHint close)
            {
                return Close(close.ViewModelToClose);
            }
            // Any hint other than a close hint is only printed and reported as handled.
            // MvvmCross's own presenters run the handler registered for the hint's type instead.
            Console.WriteLine($"== hint {hint.GetType().Name} (nothing to do)");
            return Task.FromResult(true);
        }

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            bool visible;
            lock (_lock)
            {
                if (!Stack.Contains(viewModel) && !Tabs.Contains(viewModel))
                {
                    return Task.FromResult(false);
                }
                visible = VisibleScreens().Contains(viewModel);
            }
            Console.WriteLine($"== closed {viewModel.GetType().Name}");
            if (visible)
            {
                HideTop();
            }
            Destroy(viewModel);
            if (visible)
            {
                RevealTop();
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Switches to tab index; the old tab disappears and the new one appears.
        /// </summary>
        public bool SelectTab(int index)
        {
            if (index < 0 || index >= Tabs.Count)
            {
                return false;
            }
            var covered = TabHost == null || Stack.LastOrDefault() != TabHost;
            if (!covered && SelectedTab >= 0)
            {
                Hide(Tabs[SelectedTab]);
            }
            SelectedTab = index;
            if (!covered)
            {
                Reveal(Tabs[index]);
            }
            return true;
        }

        private void Destroy(IMvxViewModel viewModel)
        {
            if (viewModel == TabHost)
            {
                foreach (var tab in Tabs.ToList())
                {
                    Destroy(tab);
                }
            }
            lock (_lock)
            {
                Stack.Remove(viewModel);
                Tabs.Remove(viewModel);
                if (viewModel == TabHost)
                {
                    TabHost = null;
                    SelectedTab = -1;
                }
                if (SelectedTab >= Tabs.Count)
                {
                    SelectedTab = Tabs.Count - 1;
                }
            }
            viewModel.ViewDestroy();
        }

        private void CloseAll()
        {
            HideTop();
            List<IMvxViewModel> all;
            lock (_lock)
            {
                all = Enumerable.Reverse(Stack).ToList();
            }
            foreach (var viewModel in all)
            {
                Destroy(viewModel);
            }
        }

        // The top screen, with its selected tab when it is the tab screen.
        private List<IMvxViewModel> VisibleScreens()
        {
            lock (_lock)
            {
                var top = Stack.LastOrDefault();
                var visible = new List<IMvxViewModel>();
                if (top != null)
                {
                    visible.Add(top);
                }
                if (top != null && top == TabHost && SelectedTab >= 0)
                {
                    visible.Add(Tabs[SelectedTab]);
                }
                return visible;
            }
        }

        private void HideTop()
        {
            VisibleScreens().ForEach(Hide);
        }

        private void RevealTop()
        {
            VisibleScreens().ForEach(Reveal);
        }

        private static void Hide(IMvxViewModel viewModel)
        {
            viewModel?.ViewDisappearing();
            viewModel?.ViewDisappeared();
        }

        private static void Reveal(IMvxViewModel viewModel)
        {
            viewModel?.ViewAppearing();
            viewModel?.ViewAppeared();
        }
    }
}
