// Stand-in for MvvmCross (not served here): builds view models through the IoC and runs Prepare and Initialize.
using System;
using System.Threading.Tasks;
using MvvmCross.Exceptions;
using MvvmCross.Navigation.EventArguments;

namespace MvvmCross.ViewModels
{
    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null);
        IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null);
    }

    public class MvxDefaultViewModelLoader : IMvxViewModelLoader
    {
        /// <summary>
        /// Uses the request's instance if it carries one, else constructs the type; then Prepare()
        /// and a started Initialize() kept in InitializeTask.
        /// </summary>
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null)
        {
            var viewModel = GetInstance(request);
            viewModel.Prepare();
            StartInitialize(viewModel);
            return viewModel;
        }

        public IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null)
        {
            var viewModel = GetInstance(request);
            if (viewModel is not IMvxViewModel<TParameter> withParameter)
            {
                throw new MvxException($"{viewModel.GetType().FullName} does not take a parameter of type {typeof(TParameter).FullName}");
            }
            viewModel.Prepare();
            withParameter.Prepare(param);
            StartInitialize(viewModel);
            return viewModel;
        }

        private static IMvxViewModel GetInstance(MvxViewModelRequest request)
        {
            if (request is MvxViewModelInstanceRequest instanceRequest && instanceRequest.ViewModelInstance != null)
            {
                return instanceRequest.ViewModelInstance;
            }
            return (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(request.ViewModelType);
        }

        // As in MvvmCross, a failing Initialize is logged and does not stop the navigation.
        private static void StartInitialize(IMvxViewModel viewModel)
        {
            viewModel.InitializeTask = Run(viewModel);
        }

        private static async Task Run(IMvxViewModel viewModel)
        {
            try
            {
                await viewModel.Initialize();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"[MvvmCross] {viewModel.GetType().Name}.Initialize failed: {ex}");
            }
        }
    }
}
