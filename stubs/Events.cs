// Stand-in for the host's event publisher (Nop.Core.Events): each event goes to the consumers registered with the host.
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Core.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }

    public record EntityInsertedEvent<T>(T Entity);

    public record EntityUpdatedEvent<T>(T Entity);

    public record EntityDeletedEvent<T>(T Entity);

    public interface IEventPublisher
    {
        Task PublishAsync<TEvent>(TEvent @event);
    }

    public class EventPublisher : IEventPublisher
    {
        private readonly IServiceProvider _serviceProvider;

        public EventPublisher(IServiceProvider serviceProvider) => _serviceProvider = serviceProvider;

        public async Task PublishAsync<TEvent>(TEvent @event)
        {
            foreach (var consumer in _serviceProvider.GetServices<IConsumer<TEvent>>())
            {
                // A consumer's exception propagates and skips the remaining consumers in this
                // stub, unlike nopCommerce, whose publisher logs it and moves on to the next
                // consumer.
                await consumer.HandleEventAsync(@event);
            }
        }
    }

    public static class EventPublisherExtensions
    {
        public static Task EntityInsertedAsync<T>(this IEventPublisher eventPublisher, T entity) where T : BaseEntity
        {
            return eventPublisher.PublishAsync(new EntityInsertedEvent<T>(entity));
        }

        public static Task EntityUpdatedAsync<T>(this IEventPublisher eventPublisher, T entity) where T : BaseEntity
        {
            return eventPublisher.PublishAsync(new EntityUpdatedEvent<T>(entity));
        }

        public static Task EntityDeletedAsync<T>(this IEventPublisher eventPublisher, T entity) where T : BaseEntity
        {
            return eventPublisher.PublishAsync(new EntityDeletedEvent<T>(entity));
        }
    }
}
