namespace Common.Connection.Connection.Pipelines
{
    /// <summary>
    ///     Базовый класс для обработчиков входящего потока, который обрабатывает только определённый тип сообщений.
    ///     Класс автоматически пропускает все сообщения другого типа в следующий обработчик.
    ///     Класс нужно прочитать вместе с <see cref="IInboundHandler" />
    ///     и <see cref="Channel.IInboundPipelineMessage" />, чтобы осознать в полном объёме.
    /// </summary>
    /// <typeparam name="TMessage">
    ///     Тип сообщений, которые обрабатывает данный обработчик.
    ///     Должен быть классом и реализовывать интерфейс <see cref="Channel.IInboundPipelineMessage" />.
    /// </typeparam>
    public abstract class InboundHandler<TMessage> : IInboundHandler where TMessage : class, Channel.IInboundPipelineMessage
    {
        /// <summary>
        ///     Метод, обработки сообщения типа <see cref="TMessage" />.
        /// </summary>
        /// <param name="context">Контекст обработчика. Нужен для отправки сообщения на следующий обработчик.</param>
        /// <param name="message">Тип сообщения, который обрабатывает данный обработчик.</param>
        protected abstract void HandleInboundStream(IInboundHandlerContext context, TMessage message);

        /// <summary>
        /// Messages of other types pass on unchanged. For its own type, a handler must call
        /// context.SendInboundStream itself, or the message goes no further.
        /// </summary>
        public void HandleInboundStream(IInboundHandlerContext context, Channel.IInboundPipelineMessage message)
        {
            if (message is TMessage typedMessage)
                HandleInboundStream(context, typedMessage);
            else
                context.SendInboundStream(message);
        }
    }
}
