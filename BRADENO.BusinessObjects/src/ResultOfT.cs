/*
 * Has the same shape as Result, but the payload is typed as T, so callers can read Data without a
 * cast; no defaults are set and nothing links the fields.
 */
using System;


namespace BRADENO.BusinessObjects
{
    public class Result<T>
    {
        public ResultTypes ResultType
        {
            get;
            set;
        }

        public Exception Exception
        {
            get;
            set;
        }

        public string ErrorMessage
        {
            get;
            set;
        }

        public T Data
        {
            get;
            set;
        }
    }
}
