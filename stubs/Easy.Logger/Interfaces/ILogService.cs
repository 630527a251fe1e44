// Stand-in for Easy.Logger.Interfaces' ILogService: hands out a logger per class.
namespace Easy.Logger.Interfaces
{
    public interface ILogService
    {
        IEasyLogger GetLogger<T>();
    }
}
