/*
 * Inclusive range of message types, compared by their underlying enum values.
 */
namespace WeldeLio
{
    internal struct MessageTypeRange
    {
        public Message.Types Min;
        public Message.Types Max;
        public bool Contains(Message.Types messageType)
        {
            return messageType >= Min && messageType <= Max;
        }
    }
}
