using System;

namespace MileLio.Commons.Exceptions
{
    /// <summary>
    /// A rule of the business was broken. Its message is meant for the user.
    /// </summary>
    public class BusinessException : Exception
    {
        public BusinessException(string message) : base(message) { }
    }

    /// <summary>
    /// The code reached a case that it does not handle.
    /// </summary>
    public class ErrorDeProgramacionException : Exception
    {
        public ErrorDeProgramacionException(string message) : base(message) { }
    }
}
