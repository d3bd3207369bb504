// Stand-in for the remote log ingestion service that RemoteLogIngestionSink posts to, which can't
// be had here: it listens on the URL given as its argument and, for each POSTed event, prints the
// API key header it got and the JSON body, then answers 200 OK.
using System.Net;

var url = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
using var listener = new HttpListener();
listener.Prefixes.Add(url);
listener.Start();
Console.WriteLine($"Log ingestion stand-in listening on {url}");

while (true)
{
    var context = await listener.GetContextAsync();
    using var reader = new StreamReader(context.Request.InputStream);
    var body = await reader.ReadToEndAsync();
    Console.WriteLine($"{context.Request.HttpMethod} x-api-key={context.Request.Headers["x-api-key"]} {body}");
    context.Response.StatusCode = (int)HttpStatusCode.OK;
    context.Response.Close();
}
