/*
 * Error details for the error view: a code, a reference and a message, set once in the constructor
 * and read-only afterwards.
 */
using System.Web;

namespace ElbeVel.Web.Views.General
{
    public class Error
    {
        public string Code { get; private set; }
        public string Reference { get; private set; }
        public string Message { get; private set; }
        public Error(string code, string reference, string message)
        {
            Code = code;
            Reference = reference;
            Message = message;
        }
    }
}
