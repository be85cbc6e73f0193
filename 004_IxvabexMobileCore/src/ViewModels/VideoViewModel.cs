/*
 * Holds the video URL received as the navigation parameter and provides a command that closes the
 * screen through the shared navigation wrapper.
 */
using System;
using System.Threading.Tasks;

using MvvmCross.Commands;
using MvvmCross.Presenters.Attributes;

using Ixvabex.Mobile.Core.ViewModels.Base;
using Ixvabex.Mobile.Core.Managers;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class VideoViewModel : BaseViewModel<string>
    {
        public string Url { get; set; }

        public IMvxAsyncCommand CloseVideoCommand { get; }

        public VideoViewModel() : base()
        {
            CloseVideoCommand = new MvxAsyncCommand(CloseVideo);
        }

        /// <summary>
        /// Stores the string as given, without checking it for null or empty.
        /// </summary>
        public override void Prepare(string parameter)
        {
            Url = parameter;
        }

        protected async Task CloseVideo()
        {
            await Navigation.Close(this);
        }
    }
}
