// Stand-in for the MvvmCross binding parts (not served here): the fluent binding set, binding context and enumerable helpers the iOS views call; descriptions are kept, nothing is bound.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MvvmCross.Binding;
using MvvmCross.Converters;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext : IDisposable
    {
        object DataContext { get; set; }

        void DelayBind(Action action);
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public class MvxBindingContext : IMvxBindingContext
    {
        private readonly List<Action> _delayedActions = new List<Action>();

        public object DataContext { get; set; }

        public void DelayBind(Action action)
        {
            _delayedActions.Add(action);
        }

        public void Dispose()
        {
            _delayedActions.Clear();
        }
    }

    public class MvxTaskBasedBindingContext : MvxBindingContext
    {
    }

    public class MvxFluentBindingDescription<TTarget, TSource>
    {
        public MvxFluentBindingDescription(TTarget target)
        {
            Target = target;
        }

        public TTarget Target { get; }
        public string TargetPath { get; private set; }
        public string SourcePath { get; private set; }
        public string ConverterName { get; private set; }
        public IMvxValueConverter Converter { get; private set; }
        public object ConverterParameter { get; private set; }
        public MvxBindingMode Mode { get; private set; }

        public MvxFluentBindingDescription<TTarget, TSource> For(string targetPath)
        {
            TargetPath = targetPath;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetPath)
        {
            TargetPath = targetPath.ToString();
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(string sourcePath)
        {
            SourcePath = sourcePath;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourcePath)
        {
            SourcePath = sourcePath.ToString();
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(string converterName, object converterParameter = null)
        {
            ConverterName = converterName;
            ConverterParameter = converterParameter;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(IMvxValueConverter converter, object converterParameter = null)
        {
            Converter = converter;
            ConverterParameter = converterParameter;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> OneWay()
        {
            Mode = MvxBindingMode.OneWay;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> TwoWay()
        {
            Mode = MvxBindingMode.TwoWay;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> OneTime()
        {
            Mode = MvxBindingMode.OneTime;
            return this;
        }
    }

    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource> where TOwningTarget : class, IMvxBindingContextOwner
    {
        private readonly List<object> _descriptions = new List<object>();

        public MvxFluentBindingDescriptionSet(TOwningTarget bindingContextOwner)
        {
            BindingContextOwner = bindingContextOwner;
        }

        public TOwningTarget BindingContextOwner { get; }

        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget) where TChildTarget : class
        {
            var description = new MvxFluentBindingDescription<TChildTarget, TSource>(childTarget);
            _descriptions.Add(description);
            return description;
        }

        public void Apply()
        {
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TTarget, TSource> CreateBindingSet<TTarget, TSource>(this TTarget target) where TTarget : class, IMvxBindingContextOwner
        {
            return new MvxFluentBindingDescriptionSet<TTarget, TSource>(target);
        }

        public static void DelayBind(this IMvxBindingContextOwner owner, Action action)
        {
            owner.BindingContext.DelayBind(action);
        }
    }
}

namespace MvvmCross.Binding.Extensions
{
    public static class MvxEnumerableExtensions
    {
        public static int Count(this IEnumerable items)
        {
            return items?.Cast<object>().Count() ?? 0;
        }

        public static object ElementAt(this IEnumerable items, int position)
        {
            return items.Cast<object>().ElementAt(position);
        }

        public static object ElementAt(this IEnumerable items, nint position)
        {
            return items.Cast<object>().ElementAt((int)position);
        }

        public static int GetPosition(this IEnumerable items, object item)
        {
            var position = 0;
            foreach (var candidate in items)
            {
                if (Equals(candidate, item))
                {
                    return position;
                }
                position++;
            }
            return -1;
        }
    }
}
