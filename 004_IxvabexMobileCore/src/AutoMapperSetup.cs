/*
 * Builds the AutoMapper mapper that copies the app's local Realm entity types into the same-named
 * model types of the shared common library, plus a two-way map for the red/yellow measure
 * difference type. Setup creates a new configuration and a new mapper on every call, so a caller
 * that wants one shared instance must keep the returned object. The Profile alias makes the bare
 * name mean the entity type, since AutoMapper has its own Profile class.
 */
using AutoMapper;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Models;
using Profile = Ixvabex.Mobile.Core.Entities.Profile;

namespace Ixvabex.Mobile.Core
{
    public static class AutoMapperSetup
    {

        public static IMapper Setup()
        {
            var config = new MapperConfiguration(cfg =>
            {
                // Realm Entities to Ixvabex.Common.Libraries.EntityModels
	            cfg.CreateMap<Organization, Ixvabex.Common.Libraries.EntityModels.Organization>();                
	            cfg.CreateMap<OrganizationProtocol, Ixvabex.Common.Libraries.EntityModels.OrganizationProtocol>();
	            // A second source type, not backed by Realm, also maps onto OrganizationProtocol,
	            // so that destination can be produced from either model.
	            cfg.CreateMap<ViewModels.Abstract.NonRealmOrganizationProtocolModel, Ixvabex.Common.Libraries.EntityModels.OrganizationProtocol>();
	            cfg.CreateMap<OrganizationSurvey, Ixvabex.Common.Libraries.EntityModels.OrganizationSurvey>().ForMember(d => d.Items, c => c.MapFrom(s => s.Items));
	            cfg.CreateMap<OrganizationSurveyItem, Ixvabex.Common.Libraries.EntityModels.OrganizationSurveyItem>().ForMember(d => d.Items, c => c.MapFrom(s => s.Items));
	            cfg.CreateMap<OrganizationSurveyItemAnswer, Ixvabex.Common.Libraries.EntityModels.OrganizationSurveyItemAnswer>();
	            cfg.CreateMap<Profile, Ixvabex.Common.Libraries.EntityModels.Profile>();
	            cfg.CreateMap<ProfileEvent, Ixvabex.Common.Libraries.EntityModels.ProfileEvent>();
	            // The names differ here, so the entity's Id is copied into ProfileTestDemandId
	            // explicitly.
	            cfg.CreateMap<ProfileTestDemand, Ixvabex.Common.Libraries.EntityModels.ProfileTestDemand>().ForMember(d => d.ProfileTestDemandId, c => c.MapFrom(s => s.Id));
	            cfg.CreateMap<ProfileTest, Ixvabex.Common.Libraries.EntityModels.ProfileTest>().ForMember(d => d.Results, c => c.MapFrom(s => s.Results));
	            cfg.CreateMap<ProfileTestResult, Ixvabex.Common.Libraries.EntityModels.ProfileTestResult>();
	            cfg.CreateMap<RegulationMeasure, Ixvabex.Common.Libraries.EntityModels.RegulationMeasure>().ForMember(d => d.Tests, c => c.MapFrom(s => s.Tests));
	            cfg.CreateMap<RegulationMeasureTest, Ixvabex.Common.Libraries.EntityModels.RegulationMeasureTest>();
	            
				// This pair is mapped in both directions; every other map above is one-way.
				cfg.CreateMap<RedYellowMeasureDifferenceDTO, Ixvabex.Common.Libraries.Helpers.RedYellowMeasureDifference>();
				cfg.CreateMap<Ixvabex.Common.Libraries.Helpers.RedYellowMeasureDifference, RedYellowMeasureDifferenceDTO>();
			});

            var mapper = config.CreateMapper();
            return mapper;
		}
    }
}
