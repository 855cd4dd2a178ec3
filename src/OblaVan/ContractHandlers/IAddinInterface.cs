namespace OblaVan.ContractHandlers
{
    /// <summary>
    /// Each method returns success, and on failure puts the error JSON in outputJson.
    /// </summary>
    public interface IAddinInterface
    {
        /// <summary>
        /// Get Capability Info for OOBE background service.
        /// </summary>
        /// <param name="inputJson">Capability List in Json format</param>
        /// <param name="outputJson">Register status and DoRegistration OOBE flow flag</param>
        /// <returns>Success or not</returns>
        bool GetCapability(string inputJson, out string outputJson);

        /// <summary>
        /// Get Registration status for SuFU.
        /// </summary>
        /// <param name="inputJson">Setting List in Json format</param>
        /// <param name="outputJson">Status with is current product regsitered;is regsitered by OOBE;is regsitered by companion</param>
        /// <returns>Success or not</returns>
        bool GetRegistrationStatus(string inputJson, out string outputJson);

        /// <summary>
        /// Get OOBE status for SuFU.
        /// </summary>
        /// <param name="inputJson">Listof OOBE flag with IsOOBEProcessed(registering),IsMSADataReceived,IsUserConsentForRegistrationAndLIDChecked</param>
        /// <param name="outputJson">Status with all of OOBE flow status</param>
        /// <returns>Success or not</returns>
        bool GetOOBEStatus(string inputJson, out string outputJson);

        /// <summary>
        /// Call register process action.
        /// </summary>
        /// <param name="inputJson">Empty string</param>
        /// <param name="outputJson">Empty string</param>
        /// <returns>Success or not</returns>
        bool DoRegistration(string inputJson, out string outputJson);
    }
}
