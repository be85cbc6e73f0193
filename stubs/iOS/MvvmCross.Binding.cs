// Stand-in for the MvvmCross binding parts (not served here): the fluent binding set, binding context and enumerable helpers the iOS views call; nothing is bound.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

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
        public object DataContext { get; set; }

        /// <summary>
        /// The action is dropped and never run in this stub, while MvvmCross runs it once a data
        /// context is set.
        /// </summary>
        public void DelayBind(Action action)
        {
        }

        public void Dispose()
        {
        }
    }

    public class MvxTaskBasedBindingContext : MvxBindingContext
    {
    }

    public class MvxFluentBindingDescription<TTarget, TSource>
    {
        public MvxFluentBindingDescription<TTarget, TSource> For(string targetPath)
        {
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetPath)
        {
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourcePath)
        {
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(string converterName, object converterParameter = null)
        {
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> OneWay()
        {
            return this;
        }
    }

    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource> where TOwningTarget : class, IMvxBindingContextOwner
    {
        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget) where TChildTarget : class
        {
            return new MvxFluentBindingDescription<TChildTarget, TSource>();
        }

        /// <summary>
        /// Nothing is bound in this stub, unlike MvvmCross, where Apply creates the described
        /// bindings.
        /// </summary>
        public void Apply()
        {
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TTarget, TSource> CreateBindingSet<TTarget, TSource>(this TTarget target) where TTarget : class, IMvxBindingContextOwner
        {
            return new MvxFluentBindingDescriptionSet<TTarget, TSource>();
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

    }
}
