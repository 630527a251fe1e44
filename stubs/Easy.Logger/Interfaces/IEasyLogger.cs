// Stand-in for Easy.Logger.Interfaces' IEasyLogger: the logging calls the launcher makes.
using System;

namespace Easy.Logger.Interfaces
{
    public interface IEasyLogger
    {
        void Debug(string message);

        void Error(string message);

        void Error(string message, Exception exception);

        void Error(Exception exception);
    }
}
