using System.Runtime.InteropServices;

namespace MiveLix
{
    public static class COMHelper
    {
        /// <summary>
        /// The running instance registered under progId; throws when there is none.
        /// </summary>
        public static object GetActiveObject(string progId) => Marshal.GetActiveObject(progId);
    }
}
