// Stand-in for MvvmCross (not served here): the view lookup a platform Setup builds from its view assemblies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.ViewModels;

namespace MvvmCross.Views
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MvxViewForAttribute : Attribute
    {
        public MvxViewForAttribute(Type viewModel)
        {
            ViewModel = viewModel;
        }

        public Type ViewModel { get; set; }
    }

    public interface IMvxViewsContainer
    {
        /// <summary>
        /// The view type for a view model type, or null when none is found.
        /// </summary>
        Type GetViewType(Type viewModelType);
    }

    /// <summary>
    /// Maps a view model to the concrete view (IMvxView) in the view assemblies that names it: by
    /// [MvxViewFor], else by a generic base over it (MvxViewController&lt;XViewModel&gt;,
    /// MvxFragment&lt;XViewModel&gt;...), else by name (XView, XViewController, XFragment,
    /// XActivity for XViewModel); the first assembly wins. A view model with no view of its own
    /// takes its base type's view.
    /// </summary>
    public class MvxViewsContainer : IMvxViewsContainer
    {
        private static readonly string[] NamePostfixes = { "ViewController", "View", "Fragment", "Activity" };
        private readonly List<Type> _views;

        public MvxViewsContainer(IEnumerable<Assembly> viewAssemblies)
        {
            _views = viewAssemblies.Distinct().SelectMany(a => a.GetTypes())
                .Where(t => !t.IsAbstract && !t.ContainsGenericParameters && typeof(IMvxView).IsAssignableFrom(t))
                .ToList();
        }

        public Type GetViewType(Type viewModelType)
        {
            for (var vmType = viewModelType; vmType != null && typeof(IMvxViewModel).IsAssignableFrom(vmType); vmType = vmType.BaseType)
            {
                var view = _views.FirstOrDefault(t => t.GetCustomAttribute<MvxViewForAttribute>()?.ViewModel == vmType)
                    ?? _views.FirstOrDefault(t => GenericViewModelOf(t) == vmType)
                    ?? _views.FirstOrDefault(t => NamePostfixes.Any(p => t.Name == vmType.Name.Replace("ViewModel", p)));
                if (view != null)
                {
                    return view;
                }
            }
            return null;
        }

        private static Type GenericViewModelOf(Type viewType)
        {
            for (var t = viewType; t != null; t = t.BaseType)
            {
                var argument = t.IsGenericType ? t.GetGenericArguments().FirstOrDefault(a => typeof(IMvxViewModel).IsAssignableFrom(a)) : null;
                if (argument != null)
                {
                    return argument;
                }
            }
            return null;
        }
    }
}
