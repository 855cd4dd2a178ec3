/*
 * Wraps AddinInterface.GetRegistrationStatus as a CommandHandler. A true result returns the
 * settings JSON as Payload; a false result returns it as ErrorDesc with
 * Constants.DefaultErrorCode. The request payload is forwarded unread, and progressCallback is
 * never called.
 */
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;
using System;

namespace OblaVan.ContractHandlers.GetCapabilityCommand
{
    public class GetRegistrationStatusCommand : AddinInterfaceProvider
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            string outputJson;
            bool isSucceed = CreateNewAddinInterface().GetRegistrationStatus(payload, out outputJson);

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
