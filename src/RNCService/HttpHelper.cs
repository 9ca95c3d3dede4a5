/*
 * Turns a status code, a content type and a body into one HTTP response on a raw NetworkStream.
 * The string overload encodes the body as UTF-8, appends the charset to the content type and
 * passes the result to the byte overload, which builds the reason phrase from the status code.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace RNCService;

/// <summary>
/// Writes complete HTTP/1.1 responses for WebServerManager. Every response closes the connection
/// and carries the CORS headers that the OPTIONS preflight answer relies on.
/// </summary>
public static class HttpHelper
{
    public static Task WriteResponse(NetworkStream stream, string contentType, string body, int statusCode)
    {
        return WriteResponseBytes(stream, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(body), statusCode);
    }

    public static async Task WriteResponseBytes(NetworkStream stream, string contentType, byte[] body, int statusCode)
    {
        string reason = HttpStatusDescription(statusCode);
        // Content-Length is the byte count of the encoded body, not the character count, so
        // multi-byte UTF-8 text is counted correctly.
        string header = $"HTTP/1.1 {statusCode} {reason}\r\n" +
                        $"Content-Type: {contentType}\r\n" +
                        $"Content-Length: {body.Length}\r\n" +
                        "Connection: close\r\n" +
                        "Access-Control-Allow-Origin: *\r\n" +
                        "Access-Control-Allow-Methods: GET, POST, OPTIONS\r\n" +
                        "Access-Control-Allow-Headers: Content-Type\r\n" +
                        "\r\n";
        await stream.WriteAsync(Encoding.ASCII.GetBytes(header));
        await stream.WriteAsync(body);
        await stream.FlushAsync();
    }

    private static string HttpStatusDescription(int statusCode)
    {
        // Inserts a space at each lower-to-upper boundary of the enum name, so 404 gives
        // "NotFound" and then "Not Found"; a code that HttpStatusCode does not define, such as
        // 299, gives "Unknown".
        return Enum.IsDefined(typeof(HttpStatusCode), statusCode)
            ? System.Text.RegularExpressions.Regex.Replace(((HttpStatusCode)statusCode).ToString(), "(?<=[a-z])(?=[A-Z])", " ")
            : "Unknown";
    }
}
