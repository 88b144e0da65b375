/*
 * Describes a request to a custom scheme handler. Unless set, it has an empty URL, the GET method,
 * no headers and a null body.
 */
using System;

namespace Velnelor.Desktop.Core.Browser;

public class SchemeHandlerRequest
{
    public string Url { get; set; } = string.Empty;
    public string Method { get; set; } = "GET";
    public string[] Headers { get; set; } = Array.Empty<string>();
    public byte[]? PostData { get; set; }
}
