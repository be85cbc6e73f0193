/*
 * Shows a web page for a MobileWebview record and, when the user is done, marks that record as
 * shown before closing. Prepare must run before Initialize, because Initialize reads the stored
 * record to set the title and build the Url with app, version and device values. DoneAsync looks
 * the record up again in Realm and updates the stored row.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Realms;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.ViewModels.Base;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class MobileWebviewViewModel : BaseViewModel<MobileWebview>
    {
        public string Url { get; set; }

        public string Title { get; set; } = "Ixvabex";

        public string CancelText { get; set; } = "Done";

        public MobileWebview MobileWebview { get; set; }

        public int MobileWebviewId { get; set; }

        private IDeviceManager Device { get; }
        public IMvxAsyncCommand DoneCommand { get; }

        /// <summary>
        /// Keeps both the record and its Id; DoneAsync queries Realm by the Id.
        /// </summary>
        public override void Prepare(MobileWebview parameter)
        {
            MobileWebview = parameter;
            MobileWebviewId = parameter.Id;
        }

        public MobileWebviewViewModel()
        {
            Device = Mvx.IoCProvider.Resolve<IDeviceManager>();
            DoneCommand = new MvxAsyncCommand(DoneAsync);

        }

        /// <summary>
        /// Closes if no record has the Id. Otherwise it finds the record by ClientId in a second
        /// Realm instance and, in one write transaction, sets both shown flags and a UTC LastShown.
        /// If that lookup finds nothing it returns without closing.
        /// </summary>
        async Task DoneAsync()
        {
            Realm realm = App.GetRealmInstance();

            using (realm)
            {
                var existingObject = realm.All<MobileWebview>().Where(x => x.Id == MobileWebviewId).FirstOrDefault();
                if (existingObject == null)
                {
                    await Navigation.Close(this);
                    return;
                }
                using (Realm realmToWrite = App.GetRealmInstance())
                {
                    // existingObject is non-null here; a missing row closes the screen above.
                    var entityToUpdate = realmToWrite.Find<MobileWebview>(existingObject.ClientId);

                    if (entityToUpdate != null)
                    {
                        realmToWrite.Write(() =>
                        {
                            entityToUpdate.HasBeenShown = true;
                            entityToUpdate.HasBeenShownThisLogin = true;
                            entityToUpdate.LastShown = DateTime.UtcNow;
                            realmToWrite.Add(existingObject, update: true);
                        });
                    }
                    else
                    {
                        return;
                    }
                }
            }

            await Navigation.Close(this);
        }

        public override async Task Initialize()
        {
            Title = MobileWebview.Title;
            if (AppEnvironment.IsImpairment)
            {
                // The "&d=" text and device id sit inside UrlEncode, so they are escaped into the
                // v value together with platform and version.
                Url = MobileWebview.Url + "&app=readycheck&v=" + WebUtility.UrlEncode(Device.Platform + " " + Device.AppVersion + "&d=" + Device.DeviceId);
            }
            else
            {
                Url = MobileWebview.Url + "&app=sports&v=" + WebUtility.UrlEncode(Device.Platform + " " + Device.AppVersion + "&d=" + Device.DeviceId);
            }
        }

        public async override void ViewAppearing()
        {
            base.ViewAppearing();
        }
    }
}
