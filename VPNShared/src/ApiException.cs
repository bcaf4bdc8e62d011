using System;
using System.Linq;

namespace VPNShared
{
    /// <summary>
    /// An exception generated in processing an API call. Will always contain the status code and message from the API.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(int statusCode, string message)
            : base(message)
        {
            this.StatusCode = statusCode;
        }

        public int StatusCode
        {
            get; set;
        }

        public override string ToString()
        {
            return string.Format("[ApiException: StatusCode={0}, Message={1}]", StatusCode, this.Message);
        }
    }
}
