/*
 * Plain container that is serialized to JSON, holding lists of profiles, groups and protocols plus
 * one session; any property may be null.
 */
using System.Collections.Generic;
using Ixvabex.Mobile.Core.Entities;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.ViewModels.Abstract;

namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
    public class ManageSessionModel
    {
        public List<ProfileListModel> Profiles { get; set; }
        public List<NonRealmGroupModel> Groups { get; set; }
        public List<OrganizationProtocol> Protocols { get; set; }
        public Ixvabex.Mobile.Core.Models.SessionModel Session { get; set; }
    }
}
