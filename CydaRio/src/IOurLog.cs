using Microsoft.Extensions.Logging;

namespace CydaRio
{
    /// <summary>
    /// The logger behind Application.Log; the library's caller hands its implementation in.
    /// </summary>
    public interface IOurLog
    {
        void OurLog(LogLevel level, string text);
    }
}
