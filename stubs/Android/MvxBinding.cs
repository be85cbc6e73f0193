// Stand-in for MvvmCross binding (MvvmCross.Binding.BindingContext) and its Android part (not served here): the fluent binding calls the views make; Apply records nothing and binds nothing.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Android.Content;
using Android.Views;
using MvvmCross.Binding.BindingContext;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }

        void DelayBind(Action action);
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    /// <summary>
    /// Keeps the data context; delayed bindings run once one is set.
    /// </summary>
    public class MvxBindingContext : IMvxBindingContext
    {
        private readonly List<Action> _delayedActions = new List<Action>();
        private object _dataContext;

        public MvxBindingContext(object dataContext = null)
        {
            _dataContext = dataContext;
        }

        public object DataContext
        {
            get { return _dataContext; }
            set
            {
                _dataContext = value;
                if (value == null)
                {
                    return;
                }
                var actions = _delayedActions.ToArray();
                _delayedActions.Clear();
                foreach (var action in actions)
                {
                    action();
                }
            }
        }

        public void DelayBind(Action action)
        {
            if (_dataContext != null)
            {
                action();
            }
            else
            {
                _delayedActions.Add(action);
            }
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TOwningTarget, TSource> CreateBindingSet<TOwningTarget, TSource>(this TOwningTarget bindingContextOwner)
            where TOwningTarget : class, IMvxBindingContextOwner
        {
            return new MvxFluentBindingDescriptionSet<TOwningTarget, TSource>(bindingContextOwner);
        }

        public static void DelayBind(this IMvxBindingContextOwner bindingContextOwner, Action action)
        {
            bindingContextOwner.BindingContext.DelayBind(action);
        }
    }

    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource>
        where TOwningTarget : class, IMvxBindingContextOwner
    {
        private readonly TOwningTarget _bindingContextOwner;

        public MvxFluentBindingDescriptionSet(TOwningTarget bindingContextOwner)
        {
            _bindingContextOwner = bindingContextOwner;
        }

        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget)
            where TChildTarget : class
        {
            return new MvxFluentBindingDescription<TChildTarget, TSource>(childTarget);
        }

        public void Apply()
        {
        }
    }

    public class MvxFluentBindingDescription<TTarget, TSource>
        where TTarget : class
    {
        public MvxFluentBindingDescription(TTarget target)
        {
            Target = target;
        }

        public TTarget Target { get; }

        public string TargetPath { get; private set; }

        public string SourcePath { get; private set; }

        public string ConverterName { get; private set; }

        public MvxFluentBindingDescription<TTarget, TSource> For(string targetPropertyName)
        {
            TargetPath = targetPropertyName;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetPropertyPath)
        {
            // Stores the lambda's whole text, such as x => x.Text, rather than the property path
            // MvvmCross parses from it.
            TargetPath = targetPropertyPath.ToString();
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(string sourcePropertyPath)
        {
            SourcePath = sourcePropertyPath;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty)
        {
            // As with For, the source path is the whole lambda text, not a parsed path.
            SourcePath = sourceProperty.ToString();
            return this;
        }

        /// <summary>
        /// The converter parameter is dropped here, while MvvmCross passes it to the converter.
        /// </summary>
        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(string converterName, object converterParameter = null)
        {
            ConverterName = converterName;
            return this;
        }
    }
}

namespace MvvmCross.Platforms.Android.Binding
{
    internal static class NamespaceMarker
    {
    }
}

namespace MvvmCross.Platforms.Android.Binding.Views
{
    public interface IMvxLayoutInflaterHolder
    {
        LayoutInflater LayoutInflater { get; }
    }
}

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    using MvvmCross.Platforms.Android.Binding.Views;

    public interface IMvxAndroidBindingContext : IMvxBindingContext, IMvxLayoutInflaterHolder
    {
        Context Context { get; }

        IMvxLayoutInflaterHolder LayoutInflaterHolder { get; }

        View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToParent = true);
    }

    public interface IMvxAndroidBindingContextOwner : IMvxBindingContextOwner
    {
    }

    public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
    {
        public MvxAndroidBindingContext(Context context, IMvxLayoutInflaterHolder layoutInflaterHolder, object source = null)
            : base(source)
        {
            Context = context;
            LayoutInflaterHolder = layoutInflaterHolder;
        }

        public Context Context { get; }

        public IMvxLayoutInflaterHolder LayoutInflaterHolder { get; }

        public LayoutInflater LayoutInflater => LayoutInflaterHolder?.LayoutInflater ?? LayoutInflater.From(Context);

        public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToParent = true)
        {
            return LayoutInflater.Inflate(resourceId, viewGroup, attachToParent);
        }
    }

    public static class MvxAndroidBindingContextHelpers
    {
        /// <summary>
        /// The name of the custom "hidden" binding target.
        /// </summary>
        public static string BindHidden(this View view) => "Hidden";

        /// <summary>
        /// For files that import only the Android binding namespace; where both are imported the
        /// MvvmCross.Binding.BindingContext one is the better match.
        /// </summary>
        public static MvxFluentBindingDescriptionSet<TOwningTarget, TSource> CreateBindingSet<TOwningTarget, TSource>(this IMvxAndroidBindingContextOwner bindingContextOwner)
            where TOwningTarget : class, IMvxBindingContextOwner
        {
            return new MvxFluentBindingDescriptionSet<TOwningTarget, TSource>((TOwningTarget)bindingContextOwner);
        }

        public static View BindingInflate(this IMvxAndroidBindingContextOwner owner, int resourceId, ViewGroup viewGroup)
        {
            return ((IMvxAndroidBindingContext)owner.BindingContext).BindingInflate(resourceId, viewGroup, false);
        }
    }
}
