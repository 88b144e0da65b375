/*
 * Response for a custom scheme handler, defaulting to status 200 and text/html. ContentLength
 * reads the stream's Length, or 0 when Content is null.
 */
using System.IO;

namespace Velnelor.Desktop.Core.Browser;

public class SchemeHandlerResponse
{
    public int StatusCode { get; set; } = 200;
    public string ContentType { get; set; } = "text/html";
    public Stream? Content { get; set; }
    public long ContentLength => Content?.Length ?? 0;
}
