/*
 * Service lifecycle: Initialize to start, Release to shut down.
 */
namespace MideTra.Services
{
	public interface IService
	{
		void Initialize();
		void Release();
	}
}
