/*
 * Adapts AddinInterface.DoRegistration to the CommandHandler signature. On success the returned
 * text goes into Payload; on failure it goes into ErrorDesc with Constants.DefaultErrorCode.
 * payload is passed on unchanged and progressCallback is never called.
 */
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;
using System;

namespace OblaVan.ContractHandlers.GetCapabilityCommand
{
    public class DoRegistrationCommand : AddinInterfaceProvider
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            string outputJson;
            bool isSucceed = CreateNewAddinInterface().DoRegistration(payload, out outputJson);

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
