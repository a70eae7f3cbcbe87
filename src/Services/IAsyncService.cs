/*
 * A service whose start-up finishes later than its Initialize call. ServiceContext waits for every
 * such service to send once before it runs its continuation, so each one must also be an ISender.
 */
using MideTra.Services;

namespace Game.Services
{
    public interface IAsyncService : IService
    {
    }
}
