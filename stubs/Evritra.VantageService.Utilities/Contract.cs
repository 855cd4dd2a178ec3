// Stand-in for the host service's request and response contract.
namespace Evritra.VantageService.Utilities.Contract
{
    public enum ResponseType
    {
        Result,
        Status
    }

    public class Request
    {
        public string Contract { get; set; }

        public string Command { get; set; }

        public string Payload { get; set; }
    }

    public class Response
    {
        public string Payload { get; set; }

        public int ErrorCode { get; set; }

        public string ErrorDesc { get; set; }

        public ResponseType Type { get; set; }
    }
}
