using System;

namespace Script.Supports.Utils
{
    public static class ProxyServerSettingUtility
    {
        public const string EmptyHostStringMessage = "Proxy Server host string is empty.";
        public const string FailedParseMessage = "Failed to parse proxy address";
        public const string FailedParsingPortMessage = "Failed to parse proxy server port:";

        /// <summary>
        /// Parse proxyServerHostString to extract IP Address and port to out parameter.
        /// <br/>
        /// ex proxyServerHoststring: 127.0.0.1:8080
        /// </summary>
        /// <param name="proxyServerHostString">
        /// proxy server host string e.x. 127.0.0.1:8080
        /// </param>
        /// <param name="ipAddress">
        /// (out) ip address in proxyServerHostString
        /// </param>
        /// <param name="port">
        /// (out) port number in proxyServerHostString
        /// </param>
        /// <exception cref="Exception">
        ///Thrown when failed to parse string.
        /// </exception>
        public static void ParseProxyServerHostString(string proxyServerHostString, out string ipAddress, out int port)
        {
            // The out values are set before any throw, so callers see "" and 0 on failure.
            ipAddress = "";
            port = 0;
            if (string.IsNullOrEmpty(proxyServerHostString))
            {
                throw new Exception(EmptyHostStringMessage);
            }
            // Only the whole string is trimmed; spaces around the colon stay in the parts, and
            // TryParse rejects a port such as " 8080" with a leading space.
            proxyServerHostString = proxyServerHostString.Trim();
            string[] parsedHostString = proxyServerHostString.Split(':');
            // No colon at all is reported as a port failure.
            if (parsedHostString.Length == 1)
            {
                throw new Exception($"{FailedParsingPortMessage} {proxyServerHostString}");
            }
            // More than one colon is rejected, so IPv6 literals such as "::1:8080" cannot be
            // parsed here.
            if (parsedHostString.Length > 2)
            {
                throw new Exception($"{FailedParseMessage} {proxyServerHostString}");
            }

            // The host part is not validated; an empty host such as ":8080" is accepted.
            ipAddress = parsedHostString[0];
                
            // Any integer that TryParse accepts is returned, including negatives or values above
            // 65535.
            if (!Int32.TryParse(parsedHostString[1], out port))
            {
                throw new Exception($"{FailedParsingPortMessage} {proxyServerHostString}");
            }
        }
    }
}
