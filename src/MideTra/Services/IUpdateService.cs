/*
 * Service that also receives a regular Update call.
 */
namespace MideTra.Services
{
	public interface IUpdateService : IService
	{
		void Update();
	}
}
