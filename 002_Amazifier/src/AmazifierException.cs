/*
 * Exception type for Amazifier errors, deriving from the shared WelnoTix exception and forwarding
 * message and inner exception.
 */
using System;
using WelnoTix.Base;

namespace Amazifier
{
    public class AmazifierException : WelnoTixException
    {
        public AmazifierException() { }
        public AmazifierException(string msg) : base(msg) { }
        public AmazifierException(string msg, Exception inner) : base(msg, inner) { }
    }
}
