/*
 * Writes the text of received LogMessageV1 messages to this process's log, tagged with
 * LogUtils.LOG_TAG. Error level goes to LogError and any other level to Log, and every message is
 * reported as handled.
 */
namespace WeldeLio
{
    using Utils;

    internal class LogMessageHandler : MessageHandler
    {
        public LogMessageHandler(MessageRouter messageRouter)
        {
            messageRouter.RegisterMessageHandler(Message.Types.LogMessageV1, this.HandleMessage);
        }

        public override bool HandleMessage(LogMessageV1Message message)
        {
            if (message.Level == LogMessageV1Message.LogLevel.Error)
            {
                LogUtils.LogError(message.Message, LogUtils.LOG_TAG);
            }
            else
            {
                LogUtils.Log(message.Message, LogUtils.LOG_TAG);
            }

            return true;
        }
    }
}
