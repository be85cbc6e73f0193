/*
 * Maps the core's abstract view model types to this edition's concrete ones, so shared code can
 * request an abstract screen and get the sports class. ResolveType<T> forwards to
 * ResolveType(Type), which compares the type against fifteen abstract types in turn. Any other
 * MvxViewModel type passes through unchanged, and anything else throws. The class keeps no state.
 */
using MvvmCross.ViewModels;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using System;

namespace Ixvabex.Mobile.Core.Sports.Services
{
    public class ViewModelTypeResolver : IViewModelTypeResolver
    {
        public Type ResolveType<T>()
        {
            return ResolveType(typeof(T));
        }

        public Type ResolveType(Type type)
        {
            // The checks use exact equality, so a subclass of one of these abstract types is not
            // remapped. It falls through to the MvxViewModel check below and is returned as is.
            if (type == typeof(AbstractDashboardViewModel))
            {
                return typeof(DashboardViewModel);
            }

            if (type == typeof(AbstractSessionsViewModel))
            {
                return typeof(SessionsViewModel);
            }

            if (type == typeof(AbstractSessionDetailViewModel))
            {
                return typeof(SessionDetailViewModel);
            }

            if (type == typeof(AbstractOrganizationsViewModel))
            {
                return typeof(OrganizationsViewModel);
            }

            if (type == typeof(AbstractGroupsViewModel))
            {
                return typeof(GroupsViewModel);
            }

            if (type == typeof(AbstractNewManageProfileViewModel))
            {
                return typeof(NewManageProfileViewModel);
            }

            if (type == typeof(AbstractProfilesViewModel))
            {
                return typeof(ProfilesViewModel);
            }

            if (type == typeof(AbstractIndividualProfilesListViewModel))
            {
                return typeof(IndividualProfilesListViewModel);
            }

            if (type == typeof(AbstractShareCodeViewModel))
            {
                return typeof(ShareCodeViewModel);
            }

            if (type == typeof(AbstractShareProfileViewModel))
            {
                return typeof(ShareProfileViewModel);
            }

            if (type == typeof(AbstractProfileTestViewModel))
            {
                return typeof(ProfileTestViewModel);
            }

            if (type == typeof(AbstractProfileViewModel))
            {
                return typeof(ProfileViewModel);
            }

            if (type == typeof(AbstractProtocolSelectViewModel))
            {
                return typeof(ProtocolSelectViewModel);
            }

            if (type == typeof(AbstractTestBuilderViewModel))
            {
                return typeof(TestBuilderViewModel);
            }

            if (type == typeof(AbstractCodeBuilderViewModel))
            {
                return typeof(CodeBuilderViewModel);
            }

            // An unmapped view model type is returned itself, for example a concrete sports view
            // model requested directly.
            if (typeof(MvxViewModel).IsAssignableFrom(type))
            {
                return type;
            }

            // A null type reaches this line, because every comparison and IsAssignableFrom(null)
            // are false, and then type.Name throws NullReferenceException instead of this
            // exception.
            throw new Exception("Requested type " + type.Name + " is not a view model type");
        }
    }
}
