/*
 * Passes each message that MessageDecoder lets through to the delegates registered for its type,
 * and reports through OnUnhandledMessage any message that no delegate accepts.
 */
using System.Collections.Generic;

namespace WeldeLio
{
    public class MessageRouter
    {
        private Dictionary<Message.Types, List<HandleMessage>> registeredMessageHandlers =
            new Dictionary<Message.Types, List<HandleMessage>>();

        public event OnUnhandledMessage OnUnhandledMessage;

        public MessageRouter(MessageDecoder messageDecoder)
        {
            messageDecoder.OnMessageDecoded += OnMessage;
        }

        /// <summary>
        /// Handlers accumulate per type with no duplicate check, so registering the same delegate
        /// twice makes it run twice per message.
        /// </summary>
        public void RegisterMessageHandler(Message.Types type, HandleMessage messageHandler)
        {
            if (registeredMessageHandlers.ContainsKey(type))
            {
                registeredMessageHandlers[type].Add(messageHandler);
            }
            else
            {
                var messageHandlers = new List<HandleMessage> { messageHandler };
                registeredMessageHandlers[type] = messageHandlers;
            }
        }

        private void OnMessage(Message message)
        {
            var type = message.MessageType;

            if (!registeredMessageHandlers.ContainsKey(type))
            {
                if (OnUnhandledMessage != null)
                {
                    RaiseUnhandledMessage(message);
                }
                return;
            }

            var messageHandlers = registeredMessageHandlers[type];

            bool handled = false;
            foreach (var messageHandler in messageHandlers)
            {
                // Uses |= rather than ||, so every handler runs, in registration order, even after
                // one has returned true.
                handled |= messageHandler(message);
            }
            // A type whose registered handlers all return false is reported the same way as a type
            // with none.
            if (!handled)
            {
                RaiseUnhandledMessage(message);
            }
        }

        private void RaiseUnhandledMessage(Message message)
        {
            if (OnUnhandledMessage != null)
            {
                OnUnhandledMessage(message);
            }
        }
    }
}
