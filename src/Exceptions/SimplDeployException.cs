/*
 * Declares the program's own exception type, raised for example when an embedded resource is
 * missing.
 */
namespace SimplDeploy.Exceptions
{
    using System;

    public class SimplDeployException : Exception
    {
        public SimplDeployException(string message, Exception innerException = null)
            : base(message, innerException)
        { }
    }
}
