// Stand-in for MvvmCross (not served here): navigation that loads view models and hands them to the presenter.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    /// <summary>
    /// Each navigation builds (or takes) the view model, runs Prepare, awaits Initialize, then asks
    /// the IMvxViewPresenter registered in the IoC, if any, to show it. The presenter (the view) runs
    /// the view lifecycle calls. No routes are registered, so string paths never navigate.
    /// </summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly ConcurrentDictionary<IMvxViewModel, TaskCompletionSource<object>> _pendingResults =
            new ConcurrentDictionary<IMvxViewModel, TaskCompletionSource<object>>(ReferenceEqualityComparer.Instance);

        public MvxNavigationService(IMvxViewModelLoader viewModelLoader)
        {
            _viewModelLoader = viewModelLoader;
        }

        private static IMvxViewPresenter Presenter => Mvx.IoCProvider.TryResolve(out IMvxViewPresenter presenter) ? presenter : null;

        /// <summary>
        /// No BeforeNavigate or AfterNavigate events are raised around any navigation here, as
        /// MvvmCross does.
        /// </summary>
        public Task<bool> Navigate(IMvxViewModel viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            var request = new MvxViewModelInstanceRequest(viewModel) { PresentationValues = presentationBundle?.Data };
            return Show(request, _viewModelLoader.LoadViewModel(request, null));
        }

        public Task<bool> Navigate<TParameter>(IMvxViewModel<TParameter> viewModel, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            var request = new MvxViewModelInstanceRequest(viewModel) { PresentationValues = presentationBundle?.Data };
            return Show(request, _viewModelLoader.LoadViewModel(request, param, null));
        }

        public Task<TResult> Navigate<TResult>(IMvxViewModelResult<TResult> viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            return WithResult<TResult>(viewModel, () => Navigate((IMvxViewModel)viewModel, presentationBundle, cancellationToken), cancellationToken);
        }

        public Task<TResult> Navigate<TParameter, TResult>(IMvxViewModel<TParameter, TResult> viewModel, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            return WithResult<TResult>(viewModel, () => Navigate<TParameter>(viewModel, param, presentationBundle, cancellationToken), cancellationToken);
        }

        public Task<bool> Navigate(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            var request = new MvxViewModelInstanceRequest(viewModelType) { PresentationValues = presentationBundle?.Data };
            return Show(request, _viewModelLoader.LoadViewModel(request, null));
        }

        public Task<bool> Navigate<TParameter>(Type viewModelType, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            var request = new MvxViewModelInstanceRequest(viewModelType) { PresentationValues = presentationBundle?.Data };
            return Show(request, _viewModelLoader.LoadViewModel(request, param, null));
        }

        public Task<TResult> Navigate<TResult>(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            var viewModel = (IMvxViewModelResult<TResult>)Mvx.IoCProvider.IoCConstruct(viewModelType);
            return Navigate(viewModel, presentationBundle, cancellationToken);
        }

        public Task<TResult> Navigate<TParameter, TResult>(Type viewModelType, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            var viewModel = (IMvxViewModel<TParameter, TResult>)Mvx.IoCProvider.IoCConstruct(viewModelType);
            return Navigate(viewModel, param, presentationBundle, cancellationToken);
        }

        public Task<bool> Navigate(string path, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default) => NoRoute<bool>(path);

        public Task<bool> Navigate<TParameter>(string path, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default) => NoRoute<bool>(path);

        public Task<TResult> Navigate<TResult>(string path, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default) => NoRoute<TResult>(path);

        public Task<TResult> Navigate<TParameter, TResult>(string path, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default) => NoRoute<TResult>(path);

        public Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default) where TViewModel : IMvxViewModel
        {
            return Navigate(typeof(TViewModel), presentationBundle, cancellationToken);
        }

        public Task<bool> CanNavigate(string path) => Task.FromResult(false);

        public Task<bool> CanNavigate(Type viewModelType)
        {
            return Task.FromResult(viewModelType != null && !viewModelType.IsAbstract && typeof(IMvxViewModel).IsAssignableFrom(viewModelType));
        }

        /// <summary>
        /// Asks the presenter to close the view model; a Navigate awaiting its result gets default.
        /// </summary>
        public async Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default)
        {
            var closed = await CloseView(viewModel);
            CompleteResult(viewModel, null);
            return closed;
        }

        /// <summary>
        /// Asks the presenter to close the view model and completes the Navigate awaiting it with the result.
        /// </summary>
        public async Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default)
        {
            var closed = await CloseView(viewModel);
            CompleteResult(viewModel, result);
            return closed;
        }

        public async Task<bool> ChangePresentation(MvxPresentationHint hint, CancellationToken cancellationToken = default)
        {
            var presenter = Presenter;
            return presenter != null && await presenter.ChangePresentation(hint);
        }

        private static async Task<bool> Show(MvxViewModelInstanceRequest request, IMvxViewModel viewModel)
        {
            request.ViewModelInstance = viewModel;
            // This stub awaits Initialize before the presenter shows the view. MvvmCross shows the
            // view model through its view dispatcher first and awaits InitializeTask afterwards,
            // so a slow Initialize delays the view here but not there.
            if (viewModel.InitializeTask != null)
            {
                await viewModel.InitializeTask;
            }
            var presenter = Presenter;
            // With no presenter registered, this stub reports success without showing anything.
            // MvvmCross hands the request to the IMvxViewDispatcher it resolved from the IoC.
            return presenter == null || await presenter.Show(request);
        }

        private static async Task<bool> CloseView(IMvxViewModel viewModel)
        {
            var presenter = Presenter;
            // This stub calls the presenter's Close directly. MvvmCross closes through the view
            // dispatcher with an MvxClosePresentationHint sent to ChangePresentation.
            return presenter == null || await presenter.Close(viewModel);
        }

        private async Task<TResult> WithResult<TResult>(IMvxViewModel viewModel, Func<Task<bool>> navigate, CancellationToken cancellationToken)
        {
            var completion = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            _pendingResults[viewModel] = completion;
            try
            {
                using (cancellationToken.Register(() => completion.TrySetCanceled()))
                {
                    if (!await navigate())
                    {
                        return default;
                    }
                    var result = await completion.Task;
                    return result is TResult typed ? typed : default;
                }
            }
            finally
            {
                _pendingResults.TryRemove(new KeyValuePair<IMvxViewModel, TaskCompletionSource<object>>(viewModel, completion));
            }
        }

        private void CompleteResult(IMvxViewModel viewModel, object result)
        {
            if (_pendingResults.TryRemove(viewModel, out var completion))
            {
                completion.TrySetResult(result);
            }
        }

        private static Task<T> NoRoute<T>(string path)
        {
            Console.Error.WriteLine($"[MvvmCross] No navigation route for path: {path}");
            return Task.FromResult(default(T));
        }
    }
}
