using System;

namespace Common.Configuration
{
    /// <summary>
    /// Holds, for the calling thread, the configuration type that a settings look-up is made with.
    /// </summary>
    public static class RuntimeHelper
    {
        [ThreadStatic]
        private static Type sConfigurationType;

        public static void SetConfigurationType(Type pType)
        {
            sConfigurationType = pType;
        }
    }
}
