/*
 * Carries the outcome type of an operation together with an optional exception, an error message
 * and an untyped payload; all four are plain settable properties without checks.
 */
using System;


namespace BRADENO.BusinessObjects
{
    public class Result
    {

        public ResultTypes ResultType {

            get;
            set;
        }

        public Exception Exception
        {
            get;
            set;
        }

        public string ErrorMessage {
            get;
            set;
        }

        public object Data {
            get;
            set;
        }
    }
}
