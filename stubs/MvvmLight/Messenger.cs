// Stand-in for GalaSoft.MvvmLight.Messaging: MVVM Light is not served by the registry here.
// Only the members that ZenveRen calls, handed on to CommunityToolkit.Mvvm's StrongReferenceMessenger.
using System;
using CommunityToolkit.Mvvm.Messaging;

namespace GalaSoft.MvvmLight.Messaging
{
    public class Messenger
    {
        public static readonly Messenger Default = new Messenger();

        public void Send<TMessage>(TMessage message) where TMessage : class
        {
            StrongReferenceMessenger.Default.Send(message);
        }

        public void Register<TMessage>(object recipient, Action<TMessage> action) where TMessage : class
        {
            StrongReferenceMessenger.Default.Register<object, TMessage>(recipient, (r, m) => action(m));
        }
    }

    public class NotificationMessage
    {
        public string Notification { get; private set; }

        public NotificationMessage(string notification)
        {
            Notification = notification;
        }
    }
}
