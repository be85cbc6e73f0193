/*
 * Saves the code built in the shared TestAndCodeBuilderService as a new baseline session. It
 * validates the profile or group choice, derives the session type and moves the end date to the
 * last second of the chosen local day. It then creates the session and posts any account
 * notifications for it. On success it opens the session detail screen, filled with protocol name
 * and items from the local Realm store, and closes itself; UsersJson separately supplies the
 * current organization's accounts as JSON.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.Services;

namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
    /// <summary>
    /// This is the ViewModel for displaying CodeBuilder on mobile view
    /// </summary>
    public class CodeBuilderViewModel : AbstractCodeBuilderViewModel
    {
        /// <summary>
        /// The accounts of the current organization, offered by the page for code notifications.
        /// </summary>
        public string UsersJson => JsonConvert.SerializeObject(App.GetRealmInstance().All<AccountOrganization>().ToList()
            .Where(x => x.OrganizationId == App.CurrentOrgId).Select(x => new { x.AccountId, x.Name }));

        #region Methods

        public override async Task SaveCode()
        {
            // The code being built is shared state kept by the TestAndCodeBuilderService
            // singleton; when there is no code, saving does nothing.
            var c = this.TestAndCodeBuilderService.CurrentTestAndCodeBuilder.Code;

            if (c is null)
                return;

            // Individual codes need a profile chosen on the view model; null and 0 both count as
            // unselected.
            if (!this.IsGroupCode && (!this.ProfileId.HasValue || this.ProfileId == 0))
            {
                await this.Dialogs.AlertAsync("Please select a Profile");
                return;
            }

            var isFullAssessment = this.TestAndCodeBuilderService.CurrentTestAndCodeBuilder.IsFullAssessment;

            BaselineSessionTypes sessionType;

            if (this.TestAndCodeBuilderService.CurrentTestAndCodeBuilder.IsGroupCode)
            {
                // Both 0 and -1 count as no group chosen.
                if (c.GroupId == 0 || c.GroupId == -1)
                {
                    await this.Dialogs.AlertAsync("Please select a Group");
                    return;
                }
                sessionType = isFullAssessment ? BaselineSessionTypes.TeamBaselineAssessment : BaselineSessionTypes.TeamBaselineScreening;
            }
            else
            {
                // An individual code without a profile (null, 0 or -1) becomes a dependent
                // session. For example, a full assessment with ProfileId -1 gives
                // DependentBaselineAssessment.
                if (!c.ProfileId.HasValue || c.ProfileId == 0 || c.ProfileId == -1)
                    sessionType = isFullAssessment ? BaselineSessionTypes.DependentBaselineAssessment : BaselineSessionTypes.DependentBaselineScreen;
                else
                    sessionType = isFullAssessment ? BaselineSessionTypes.BaselineAssessment : BaselineSessionTypes.BaselineScreen;
            }

            // Only team screenings ask for confirmation; choosing Cancel leaves the code unsaved.
            if (sessionType == BaselineSessionTypes.TeamBaselineScreening)
            {
                if (!await this.Dialogs.ConfirmAsync("Are you sure you want this code to be a Baseline Screening instead of a Baseline Assessment? Assessments are highly recommended when baseline testing athletes.", "Continue with Baseline Screening?", "Continue", "Cancel"))
                    return;
            }

            //set it to the end of the day
            var chosenDay = c.EndsOn.Kind == DateTimeKind.Utc ? c.EndsOn.ToLocalTime() : c.EndsOn;
            // A UTC value is first converted to local time so the calendar day is the user's. The
            // end is then set to 23:59:59 local and stored back as UTC; in a UTC-5 zone, for
            // example, it becomes 04:59:59 UTC on the next day.
            var endDate = new DateTime(chosenDay.Year, chosenDay.Month, chosenDay.Day, 23, 59, 59, DateTimeKind.Local);

            c.EndsOn = endDate.ToUniversalTime();

            var s = new BaselineSession()
            {
                BaselineSessionTypeId = (int)sessionType,
                StartsOn = DateTime.UtcNow,
                EndsOn = c.EndsOn,
                GroupId = c.GroupId,
                ProtocolId = c.ProtocolId,
                ProfileId = c.ProfileId,
                IsNonBaseline = c.IsNonBaseline,
                OrganizationId = this.App.CurrentOrgId,
                ShowResultsAfterSession = c.ShowResultsAfterSession,
                IsAccountCreationEnabled = c.IsAccountCreationEnabled
            };

            this.ShowLoading($"Creating...");

            var createdSession = await this.App.CreateAsync(s);

            if (createdSession is not null && createdSession.IsSuccess && createdSession.Value is not null)
            {
                var notifications = this.TestAndCodeBuilderService.CurrentTestAndCodeBuilder.BaselineSessionAccountNotifications;

                // Notifications are sent only after the session exists, since they need its Id. A
                // failure there is written to the console and does not stop the rest of the save.
                if (notifications is not null && notifications.Any())
                {
                    try
                    {
                        var apiService = new ApiService(false);
                        await apiService.CreateOrUpdateBaselineSessionAccountNotifications(createdSession.Value.Id, notifications.Select(x => x.ToApiModel()).ToList());
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
                this.App.LatestCreatedSession = createdSession.Value;
            }

            // Runs whether or not creation succeeded, so a failed save returns here without
            // navigating.
            this.HideLoading();

            if (createdSession?.IsSuccess == true && createdSession.Value != null)
            {
                SessionDetailViewModelParameters sessionParams = new SessionDetailViewModelParameters()
                {
                    SessionModel = createdSession.Value.ToSessionModel()
                };

                // Protocol name and items come from the local Realm store; when no protocol
                // matches, the detail screen gets the session without them.
                var protocol = this.App.GetRealmInstance().All<OrganizationProtocol>().ToList().FirstOrDefault(x => x.OrganizationProtocolId == sessionParams.SessionModel.ProtocolId);

                if (protocol != null)
                {
                    sessionParams.SessionModel.ProtocolName = protocol.Name;
                    sessionParams.SessionModel.ProtocolItems = protocol.Items.Select(y => y.ToOrganizationProtocolItemModel()).ToList();
                }

                // The detail screen is opened before this builder closes.
                await this.Navigation.Navigate<SessionDetailViewModel, SessionDetailViewModelParameters>(sessionParams);
                await this.CloseViewModel();
            }
        }

        #endregion End Methods
    }
}
