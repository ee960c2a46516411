using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;

namespace Studio.Backend.Client
{
    /// <summary>
    /// API Response
    /// </summary>
    public interface IApiResponse
    {
        /// <summary>
        /// The type of the response
        /// </summary>
        Type ResponseType { get; }

        /// <summary>
        /// The data of the deserialized response
        /// </summary>
        object Content { get; }

        /// <summary>
        /// The <see cref="HttpStatusCode"/> for the response
        /// </summary>
        System.Net.HttpStatusCode StatusCode { get; }

        /// <summary>
        /// The headers sent by the server as part of the response
        /// </summary>
        Multimap<string, string> Headers { get; }

        /// <summary>
        /// Any error text that came as part of the response
        /// </summary>
        string ErrorText { get; set; }

        /// <summary>
        /// Any cookies that came with the response
        /// </summary>
        List<Cookie> Cookies { get; set; }

        /// <summary>
        /// The raw content of the response
        /// </summary>
        string RawContent { get; }

    }
}
