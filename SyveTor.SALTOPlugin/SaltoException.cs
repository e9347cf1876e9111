/*
 * Carries the message returned by a failed Salto call.
 */
using System;

namespace SyveTor.SALTOPlugin
{
    public class SaltoException : Exception
    {
        public SaltoException(string message)
            :base(message)
        {
        }
    }
}
