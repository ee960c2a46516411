/*
 * Bundles what one API call returned: the status, the headers, the deserialized data of type T and
 * the raw body text. Content and ResponseType give untyped access to the data and its type through
 * IApiResponse.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Studio.Backend.Client
{
    /// <summary>
    /// API Response
    /// </summary>
    public class ApiResponse<T> : IApiResponse
    {
        public ApiResponse(HttpStatusCode statusCode, Multimap<string, string> headers, T data, string rawContent)
        {
            StatusCode = statusCode;
            Headers = headers;
            Data = data;
            RawContent = rawContent;
        }

        public T Data { get; }

        public Type ResponseType => typeof(T);

        public object Content => Data;

        public HttpStatusCode StatusCode { get; }

        public Multimap<string, string> Headers { get; }

        /// <summary>
        /// Set after construction; the default exception factory uses it as the message and content
        /// when the status is 0.
        /// </summary>
        public string ErrorText { get; set; }

        public List<Cookie> Cookies { get; set; } = new List<Cookie>();

        public string RawContent { get; }
    }
}
