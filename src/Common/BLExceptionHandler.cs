using System;
using MileLio.Commons.Exceptions;

namespace MileLio.Common.BL.Utils
{
    public static class BLExceptionHandler
    {
        /// <summary>
        /// Returns what a facade throws: a BusinessException as it is, any other exception wrapped
        /// with the original as InnerException.
        /// </summary>
        public static Exception HandleException(Exception ex)
        {
            if (ex is BusinessException)
                return ex;
            return new Exception(ex.Message, ex);
        }
    }
}
