// Stand-in for MvvmCross.Plugin.Messenger (not served here): publish/subscribe of messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MvvmCross.Plugin.Messenger
{
    public enum MvxReference
    {
        Weak,
        Strong
    }

    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender ?? throw new ArgumentNullException(nameof(sender));
        }

        public object Sender { get; private set; }
    }

    /// <summary>
    /// Disposing the token ends the subscription; holding it keeps a weak subscription alive.
    /// </summary>
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action _disposeMe;
        private readonly object[] _dependentObjects;

        public MvxSubscriptionToken(Guid id, Action disposeMe, params object[] dependentObjects)
        {
            Id = id;
            _disposeMe = disposeMe;
            _dependentObjects = dependentObjects;
        }

        public Guid Id { get; }

        public void Dispose()
        {
            _disposeMe();
        }
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    /// <summary>
    /// Delivers a message to the subscribers of its exact type: synchronously for Subscribe and
    /// SubscribeOnMainThread (there is no UI thread here), on a thread pool thread for
    /// SubscribeOnThreadPoolThread.
    /// </summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        private sealed class Subscription
        {
            public Type MessageType;
            public bool OnThreadPool;
            public Delegate StrongAction;
            public WeakReference<Delegate> WeakAction;
            public Action<Delegate, object> Invoke;

            public Delegate Action => StrongAction ?? (WeakAction.TryGetTarget(out var action) ? action : null);
        }

        private readonly object _lock = new object();
        private readonly Dictionary<Guid, Subscription> _subscriptions = new Dictionary<Guid, Subscription>();

        /// <summary>
        /// The tag is ignored here. MvvmCross stores it with the subscription so subscriptions can
        /// be counted and purged by tag.
        /// </summary>
        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
        {
            return Add(deliveryAction, reference, false);
        }

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
        {
            return Add(deliveryAction, reference, false);
        }

        public MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
        {
            return Add(deliveryAction, reference, true);
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            var deliveries = new List<(Subscription Subscription, Delegate Action)>();
            lock (_lock)
            {
                // Subscribers are matched on the message's runtime type here. MvvmCross matches on
                // Publish's type argument TMessage, so a derived message passed as its base type
                // reaches different subscribers.
                foreach (var pair in _subscriptions.Where(p => p.Value.MessageType == message.GetType()).ToList())
                {
                    var action = pair.Value.Action;
                    if (action == null)
                    {
                        _subscriptions.Remove(pair.Key);
                    }
                    else
                    {
                        deliveries.Add((pair.Value, action));
                    }
                }
            }
            foreach (var (subscription, action) in deliveries)
            {
                if (subscription.OnThreadPool)
                {
                    Task.Run(() => Deliver(subscription, action, message));
                }
                else
                {
                    subscription.Invoke(action, message);
                }
            }
        }

        private static void Deliver(Subscription subscription, Delegate action, object message)
        {
            try
            {
                subscription.Invoke(action, message);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"[MvvmCross] Message subscriber failed: {ex}");
            }
        }

        private MvxSubscriptionToken Add<TMessage>(Action<TMessage> deliveryAction, MvxReference reference, bool onThreadPool) where TMessage : MvxMessage
        {
            if (deliveryAction == null)
            {
                throw new ArgumentNullException(nameof(deliveryAction));
            }
            var id = Guid.NewGuid();
            var subscription = new Subscription
            {
                MessageType = typeof(TMessage),
                OnThreadPool = onThreadPool,
                StrongAction = reference == MvxReference.Strong ? deliveryAction : null,
                WeakAction = new WeakReference<Delegate>(deliveryAction),
                Invoke = (action, message) => ((Action<TMessage>)action)((TMessage)message)
            };
            lock (_lock)
            {
                // Unlike MvvmCross, the hub publishes no MvxSubscriberChangeMessage when the
                // number of subscribers to a message type changes.
                _subscriptions[id] = subscription;
            }
            return new MvxSubscriptionToken(id, () => Remove(id), deliveryAction);
        }

        private void Remove(Guid id)
        {
            lock (_lock)
            {
                _subscriptions.Remove(id);
            }
        }
    }
}
