/*
 * Base view model for choosing a protocol for one profile. Prepare takes the profile id, copies
 * that profile out of the realm and loads its organization's protocols. Header and
 * ProtocolDropdown are simple row models for the list. Subclasses decide what ContinueToTests
 * does, while BackToProfile closes this screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.IoC;
using Realms;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels.Abstract
{
    public abstract class AbstractProtocolSelectViewModel : BaseViewModel<int>
    {
        protected readonly ProtocolService protocolService;
        protected IEnumerable<OrganizationProtocol> _protocols;
        public string Title { get; } = "Select Protocol";
        public string BackText { get; } = "Back";
        public string NextText { get; } = "Next";
        public AbstractProtocolSelectViewModel()
        {
            protocolService = MvvmCross.Mvx.IoCProvider.Resolve<ProtocolService>();
            BackToProfileCommand = new MvxAsyncCommand(BackToProfile);
            ContinueToTestsCommand = new MvxAsyncCommand(ContinueToTests);
        }
        public IMvxCommand BackToProfileCommand { get; }
        public abstract Task ContinueToTests();
        public IMvxCommand ContinueToTestsCommand { get; }
        protected Profile Profile { get; set; }

        public override void Prepare(int parameter)
        {
            Realms.Realm realm = App.GetRealmInstance();
            var _profile = realm.All<Profile>().FirstOrDefault(i => i.Id == parameter);
            Profile = _profile.CloneToNonRealmObject();
            // Protocols are filtered by the live profile's OrganizationId and copied into plain
            // objects, detached from the realm instance.
            _protocols = realm.All<OrganizationProtocol>().Where(x => x.OrganizationId == _profile.OrganizationId).CloneToNonRealmObjectList();
        }

        public class Header
        {
            public Header(string text)
            {
                Text = text;
            }
            public string Text { get; set; }
        }

        public class ProtocolDropdown
        {
            /// <summary>
            /// Shows the selected protocol's name, or Custom when nothing is selected or its name
            /// is null.
            /// </summary>
            public string DisplayText => SelectedProtocol?.Name ?? "Custom";
            public OrganizationProtocol SelectedProtocol { get; set; }
            public List<OrganizationProtocol> AvailableProtocols { get; set; }
            /// <summary>
            /// Rebuilt on every read as id-to-name pairs, with OrganizationProtocolId as the key,
            /// for a picker.
            /// </summary>
            public List<KeyValuePair<object, string>> ProtocolIdsList => AvailableProtocols.Select(x => new KeyValuePair<object, string>(x.OrganizationProtocolId, x.Name)).ToList();
        }

        public override async Task Initialize()
        {
            await base.Initialize();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            try
            {
                // Brightness is forced to full on each appearance; a failure is logged and the
                // screen still shows.
                DeviceManager.SetBrightness(1f);
            }
            catch (Exception ex)
            {
                DebugHelper.DebugException(ex);
            }
        }

        public async Task BackToProfile() => await Navigation.Close(this);
    }
}
