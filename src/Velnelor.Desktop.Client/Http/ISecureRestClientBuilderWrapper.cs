/*
 * Fluent builder for a REST client, where each With method returns the builder so that URI, body,
 * headers, timeout, proxy and OAuth omission can be chained before Build produces the client.
 */
using System;
using System.Collections.Generic;

using Velnelor.Desktop.Common.Communication.Proxy;
using Velnelor.Desktop.Client.ResponseModel;
using System.Net;

namespace Velnelor.Desktop.Client.Http
{
    public interface ISecureRestClientBuilderWrapper
    {
        IProxyProvider ProxyProvider { get; }
        ISecureRestClientBuilderWrapper WithUri(string requestUri);
        ISecureRestClientBuilderWrapper WithUserAgent(string userAgent);
        ISecureRestClientBuilderWrapper WithBody(string body);
        ISecureRestClientBuilderWrapper WithContentType(string contentType);
        /// <summary>
        /// Sets the Accept header from a RestService kind, whereas WithCustomAcceptHeader takes a
        /// raw value.
        /// </summary>
        ISecureRestClientBuilderWrapper WithAcceptHeaderFor(RestService serviceType);
        ISecureRestClientBuilderWrapper WithoutOAuthToken();
        ISecureRestClientBuilderWrapper WithTimeout(int timeout);
        ISecureRestClientBuilderWrapper WithCustomAcceptHeader(string customAcceptHeader);

        /// <summary>
        /// Builds the client
        /// </summary>
        object Build();
        ISecureRestClientBuilderWrapper WithProxy(IProxyProvider proxyProvider);
        ISecureRestClientBuilderWrapper WithIfModifiedSince(DateTime? modifiedSinceDate);
        /// <summary>
        /// WithHeaders keys standard headers by HttpRequestHeader, while WithCustomHeader takes
        /// free-form header names as strings.
        /// </summary>
        ISecureRestClientBuilderWrapper WithHeaders(Dictionary<HttpRequestHeader, string> headers);
        ISecureRestClientBuilderWrapper WithCustomHeader(Dictionary<string, string> customHeaders);
    }
}
