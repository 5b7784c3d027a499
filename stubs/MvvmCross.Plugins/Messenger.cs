// Stand-in for MvvmCross.Plugin.Messenger 7 (not served): a real message hub. Subscribe returns a token; a weak subscription
// lives as long as its token (the token holds the delivery action), a strong one until unsubscribed; disposing the token or
// Unsubscribe<T>(token) removes it. Publish delivers to the subscribers of the message type, inline.
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Plugin;

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender ?? throw new ArgumentNullException(nameof(sender));
        }

        public object Sender { get; private set; }
    }

    public enum MvxReference
    {
        Weak,
        Strong
    }

    public sealed class MvxSubscriptionToken : IDisposable
    {
        readonly Action _disposeMe;
        readonly object[] _dependentObjects;

        public MvxSubscriptionToken(Guid id, Action disposeMe, params object[] dependentObjects)
        {
            Id = id;
            _disposeMe = disposeMe;
            _dependentObjects = dependentObjects;
        }

        public Guid Id { get; private set; }

        public void Dispose() => _disposeMe();
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken mvxSubscriptionId) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
        void Publish(MvxMessage message);
        void Publish(MvxMessage message, Type messageType);
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        sealed class Subscription
        {
            public Guid Id;
            public string Tag;
            public Action<object> Strong;
            public WeakReference<Action<object>> Weak;

            public Action<object> Action
            {
                get
                {
                    if (Strong != null)
                        return Strong;
                    return Weak.TryGetTarget(out var action) ? action : null;
                }
            }
        }

        readonly Dictionary<Type, Dictionary<Guid, Subscription>> _subscriptions = new Dictionary<Type, Dictionary<Guid, Subscription>>();

        /// <summary>
        /// This stub only stores the subscription, unlike MvvmCross, which also publishes a
        /// subscriber-change message whenever the subscriptions for a message type change.
        /// </summary>
        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage
        {
            if (deliveryAction == null)
                throw new ArgumentNullException(nameof(deliveryAction));
            Action<object> action = message => deliveryAction((TMessage)message);
            var subscription = new Subscription { Id = Guid.NewGuid(), Tag = tag };
            if (reference == MvxReference.Strong)
                subscription.Strong = action;
            else
                subscription.Weak = new WeakReference<Action<object>>(action);
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var ofType))
                    _subscriptions[typeof(TMessage)] = ofType = new Dictionary<Guid, Subscription>();
                ofType[subscription.Id] = subscription;
            }
            var id = subscription.Id;
            return new MvxSubscriptionToken(id, () => Remove(typeof(TMessage), id), action, deliveryAction);
        }

        void Remove(Type messageType, Guid id)
        {
            lock (_subscriptions)
                if (_subscriptions.TryGetValue(messageType, out var ofType))
                    ofType.Remove(id);
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken mvxSubscriptionId) where TMessage : MvxMessage
        {
            if (mvxSubscriptionId != null)
                Remove(typeof(TMessage), mvxSubscriptionId.Id);
        }

        /// <summary>
        /// The hub is looked up by the static type. So Publish&lt;MvxMessage&gt;(x) reaches only
        /// subscribers to MvxMessage itself. MvvmCross instead logs a warning for that case and
        /// switches to message.GetType().
        /// </summary>
        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage => Publish(message, typeof(TMessage));

        public void Publish(MvxMessage message) => Publish(message, message?.GetType());

        public void Publish(MvxMessage message, Type messageType)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            List<KeyValuePair<Subscription, Action<object>>> deliveries;
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(messageType, out var ofType))
                    return;
                deliveries = new List<KeyValuePair<Subscription, Action<object>>>();
                foreach (var subscription in ofType.Values.ToList())
                {
                    var action = subscription.Action;
                    if (action == null)
                        ofType.Remove(subscription.Id);
                    else
                        deliveries.Add(new KeyValuePair<Subscription, Action<object>>(subscription, action));
                }
            }
            foreach (var delivery in deliveries)
                delivery.Value(message);
        }
    }

    /// <summary>Registers IMvxMessenger (one hub for the app).</summary>
    [MvxPlugin]
    [Preserve(AllMembers = true)]
    public class Plugin : IMvxPlugin
    {
        public void Load() => Mvx.IoCProvider.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
    }
}
