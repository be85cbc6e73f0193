/*
 * Shows the test-builder model as JSON text. The constructor resolves TestAndCodeBuilderService
 * from the MvvmCross IoC container. Each time the view appears, UpdateData asks the service to
 * build the model and serializes it with Json.NET into the bindable Json property.
 * UpdateTestBuilder hands a model back by replacing the service's CurrentTestAndCodeBuilder.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.Core.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class ProtocolBuilderViewModel : BaseViewModel
    {
        public string Title { get; } = "Protocol";
        private string _json;

        private IList<NonRealmGroupModel> _groups;
        public IMvxAsyncCommand DismissCommand { get; protected set; }

        public string Json
        {
            get => _json;
            set
            {
                SetProperty(ref _json, value);
                RaisePropertyChanged(() => Json);
            }
        }

        private TestAndCodeBuilderService TestAndCodeBuilderService { get; set; }

        public IList<NonRealmGroupModel> Groups
        {
            get { return _groups; }
            private set { SetProperty(ref _groups, value); }
        }

        public ProtocolBuilderViewModel()
        {
            TestAndCodeBuilderService = Mvx.IoCProvider.Resolve<TestAndCodeBuilderService>();

            DismissCommand = new MvxAsyncCommand(() => Navigation.Close(this));
        }

        public override async Task Initialize()
        {
            await base.Initialize();
        }

        public override async void ViewAppearing()
        {
            base.ViewAppearing();

            // Runs on every appearance, not only the first, so Json is rebuilt each time the view
            // is shown.
            await UpdateData();
        }

        public override async void ViewAppeared()
        {
            base.ViewAppeared();
        }

        private async Task UpdateData()
        {
            // Any exception from building or serializing is swallowed, which leaves Json at its
            // previous value (null before the first success).
            try
            {
                var model = TestAndCodeBuilderService.BuildTestBuilderJsonModel();

                Json = JsonConvert.SerializeObject(model);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Contains no await, so it completes synchronously once the service's current model has
        /// been replaced.
        /// </summary>
        public async Task UpdateTestBuilder(TestAndCodeBuilderModel model)
        {
            TestAndCodeBuilderService.CurrentTestAndCodeBuilder = model;
        }
    }
}
