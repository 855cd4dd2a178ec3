/*
 * Wraps AddinInterface.GetCapability as a CommandHandler. The capability JSON becomes Payload on
 * success; otherwise the {"Message"} error JSON becomes ErrorDesc under
 * Constants.DefaultErrorCode. progressCallback is accepted for the delegate shape but never
 * invoked.
 */
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;
using System;

namespace OblaVan.ContractHandlers.GetCapabilityCommand
{
    public class GetCapabilityCommand : AddinInterfaceProvider
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            string outputJson;
            bool isSucceed = CreateNewAddinInterface().GetCapability(payload, out outputJson);

			if (isSucceed == true)
            {
                return new Response
                {
                    Payload = outputJson
                };
            }

            return new Response
            {
                ErrorCode = Constants.DefaultErrorCode,
                ErrorDesc = outputJson
            };
        }
    }
}
