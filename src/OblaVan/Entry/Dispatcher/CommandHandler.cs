using System;
using Evritra.VantageService.Utilities.Contract;

namespace OblaVan.Entry.Dispatcher
{
    /// <summary>
    /// Command Handler delegate, new request handler will have implementation of this delegate
    /// </summary>
    /// <param name="payload">incoming request payload</param>
    /// <param name="progressCallback">Optional callback parameter to send interim progress update responses</param>
    /// <returns>return response after handling request</returns>
    public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);
}
