// Stand-in for MvvmLight's Messenger (the MvvmLightLibs package is not served here): a message reaches
// every recipient registered for its type and its token; one sent without a token reaches only those
// registered without one.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalaSoft.MvvmLight.Messaging
{
    public class Messenger
    {
        private class Registration
        {
            public Type MessageType;
            public object Token;
            public Delegate Action;
        }

        private readonly List<Registration> _registrations = new List<Registration>();

        public static Messenger Default { get; } = new Messenger();

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            Register(recipient, null, action);
        }

        public void Register<TMessage>(object recipient, object token, Action<TMessage> action)
        {
            lock (_registrations)
            {
                _registrations.Add(new Registration { MessageType = typeof(TMessage), Token = token, Action = action });
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            Send(message, null);
        }

        public void Send<TMessage>(TMessage message, object token)
        {
            List<Registration> receivers;
            lock (_registrations)
            {
                receivers = _registrations.Where(r => r.MessageType == typeof(TMessage) && Equals(r.Token, token)).ToList();
            }
            foreach (var receiver in receivers)
            {
                ((Action<TMessage>)receiver.Action)(message);
            }
        }
    }
}
