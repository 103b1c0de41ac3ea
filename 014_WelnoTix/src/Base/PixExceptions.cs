namespace WelnoTix.Base
{
    /// <summary>
    /// Base type for the application's own exceptions; the three constructors mirror those of
    /// System.Exception.
    /// </summary>
    public class WelnoTixException : System.Exception
    {
        public WelnoTixException() : base() { }
        public WelnoTixException(string msg) : base(msg) { }
        public WelnoTixException(string msg, System.Exception inner)
            : base(msg, inner)
        {
        }
    }

    /// <summary>
    /// Derives from WelnoTixException so a handler for the base type also catches it.
    /// </summary>
    public class UnsupportedFileOperationException : WelnoTixException
    {
        public UnsupportedFileOperationException() : base() { }
        public UnsupportedFileOperationException(string msg) : base(msg) { }
        public UnsupportedFileOperationException(string msg, System.Exception inner)
            : base(msg, inner)
        {
        }
    }

}
