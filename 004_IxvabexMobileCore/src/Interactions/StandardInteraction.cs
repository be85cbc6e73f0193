/*
 * Holds an optional parameterless callback, which can be supplied at construction or assigned
 * later.
 */
using System;

namespace Ixvabex.Mobile.Core.Interactions
{
    public class StandardInteraction
    {
        public Action Callback { get; set; }

        public StandardInteraction()
        {
        }

        public StandardInteraction(Action callback)
        {
            Callback = callback;
        }
    }
}
