using System;
using System.Net;

/// <summary>
/// A WebClient whose requests give up after Timeout milliseconds.
/// </summary>
public class WebClientWithTimeout : WebClient
{
    public int Timeout { get; set; } = 100000;

    public WebClientWithTimeout() { }

    public WebClientWithTimeout(IWebProxy proxy)
    {
        Proxy = proxy;
    }

    protected override WebRequest GetWebRequest(Uri address)
    {
        var request = base.GetWebRequest(address);
        if (request != null)
            request.Timeout = Timeout;
        return request;
    }
}
