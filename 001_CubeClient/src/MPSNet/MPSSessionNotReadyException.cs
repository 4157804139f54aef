/*
 * A sealed exception type whose two constructors only forward their arguments to Exception.
 */
using System;

namespace Cube.Client.MPSNet
{
    public sealed class MPSSessionNotReadyException : Exception
    {
        public MPSSessionNotReadyException(string message) : base(message)
        {
        }

        /// <summary>
        /// Preserves the causing failure as InnerException so it can be inspected.
        /// </summary>
        public MPSSessionNotReadyException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
