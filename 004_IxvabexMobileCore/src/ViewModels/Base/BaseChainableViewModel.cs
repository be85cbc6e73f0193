/*
 * Adds a NextViewModel link to the base view models, in a plain and a parameterised form. Both
 * forms type the link as the non-generic BaseChainableViewModel.
 */
using MvvmCross.ViewModels;

namespace Ixvabex.Mobile.Core.ViewModels.Base
{
    public abstract class BaseChainableViewModel : BaseViewModel
    {
        public BaseChainableViewModel NextViewModel { get; set; }

        protected BaseChainableViewModel()
        {
        }
    }
    
    public abstract class BaseChainableViewModel<TParameter> : BaseViewModel<TParameter>
    {
        public BaseChainableViewModel NextViewModel { get; set; }

        protected BaseChainableViewModel()
        {
        }
    }
}
