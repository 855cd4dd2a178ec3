/*
 * Holds shared read-only values for the add-in: a default error code of -1, a contract name, four
 * command names and one data type name.
 */
namespace OblaVan
{
    public static class Constants
    {
        public static readonly int DefaultErrorCode = -1;
        public static readonly string ContractName = "EvritraAuthenticationPlugin";
        public static readonly string CommandNameGetCapability = "Get-Capability";
        public static readonly string CommandNameDoRegistration = "Do-Registration";
        public static readonly string CommandNameGetOOBEStatus = "Get-OOBEStatus";
        public static readonly string CommandNameGetRegistrationStatus = "Get-RegistrationStatus";
        public static readonly string DataTypeOblaVan = "DataType-OblaVan";
    }
}
