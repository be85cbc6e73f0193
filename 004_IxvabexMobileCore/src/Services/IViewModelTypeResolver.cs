/*
 * Maps a type to a view model type, either generically or by Type.
 */
using System;

namespace Ixvabex.Mobile.Core.Services
{
    public interface IViewModelTypeResolver
    {
        Type ResolveType<T>();

        Type ResolveType(Type type);
    }
}
