/*
 * Reads the error code a server puts in the X-FBox-Code header of a 400 response; any other
 * status, or a missing header, yields an empty string.
 */
using System.Linq;
using System.Net;
using System.Net.Http;

namespace ObbeNia
{
    public static class HttpResponseMessageExtension
    {
        public static string ResponseMessageErrorCode(this  HttpResponseMessage response)
        {
            if (response.StatusCode == HttpStatusCode.BadRequest
                && response.Headers.TryGetValues("X-FBox-Code", out var codeValues))
            {
                return codeValues.FirstOrDefault();
            }
            return "";
        }
    }
}
