/*
 * Sealed exception that carries only a message.
 */
using System;

namespace SyveTor.Shared.Exceptions;

public sealed class ServiceException : Exception
{
    public ServiceException(string message) : base(message)
    {
    }
}
