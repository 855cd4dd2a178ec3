/*
 * Routes a Request to a handler by looking up its contract and then its command in a two-level
 * map; one contract with four commands is registered. An unknown pair gets a 404 status response,
 * and an exception from the lookup or the handler becomes a response that carries the exception's
 * HResult and message. The map field is readonly, but its dictionaries can still be changed by any
 * caller.
 */
using OblaVan.ContractHandlers.GetCapabilityCommand;
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.Contract;

namespace OblaVan.Entry.Dispatcher
{
    /// <summary>
    /// Dispatcher to dispatch all incoming requests to respective handlers based on contract and command types
    /// </summary>
    public static class RequestDispatcher
    {
        /// <summary>
        /// Map containing all contract handlers info
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap =
            new Dictionary<string, Dictionary<string, CommandHandler>>
            {
                {
                    Constants.ContractName,
                       new Dictionary<string, CommandHandler>
                       {
                           {Constants.CommandNameGetCapability, GetCapabilityCommand.Handle},
                           {Constants.CommandNameGetOOBEStatus, GetOOBEStatusCommand.Handle},
                           {Constants.CommandNameGetRegistrationStatus,GetRegistrationStatusCommand.Handle},
                           {Constants.CommandNameDoRegistration, DoRegistrationCommand.Handle}
                       }
                }
            };

        /// <summary>
        /// Dispather method to forward incoming request to the handler based on request parameters
        /// </summary>
        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                // Both keys are checked before indexing, so a missing key never throws
                // KeyNotFoundException. Keys match case-sensitively under the default string
                // comparer. A null Contract or Command makes ContainsKey throw
                // ArgumentNullException, which the catch below turns into an error response.
                if (ContractHandlerMap.ContainsKey(req.Contract) &&
                    ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    // progressCallback is forwarded, though the four registered handlers never
                    // call it.
                    return ContractHandlerMap[req.Contract][req.Command].Invoke(req.Payload,progressCallback);
                }

                // Only this response sets Type to Status; handler responses and the exception
                // response leave Type at its default.
                return new Response
                {
                    ErrorDesc = $"{req.Contract}-{req.Command} is not supported",
                    ErrorCode = 404,
                    Type = ResponseType.Status
                };
            }
            catch (Exception e)
            {
                // The HResult is the exception's integer error code, usually negative, so it
                // cannot be mistaken for the 404 above.
                return new Response
                {
                    ErrorCode = e.HResult,
                    ErrorDesc = e.Message
                };
            }
        }
    }
}
