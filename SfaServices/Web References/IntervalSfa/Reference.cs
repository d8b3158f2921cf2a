//------------------------------------------------------------------------------
// Web reference to the SFA server's sync service, SynUserService.asmx.
//------------------------------------------------------------------------------
namespace SfaServices.IntervalSfa
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    /// <summary>
    /// Client for the sync service. Service1 creates a new one on each sync tick, sets its Url and
    /// timeout, then drops it.
    /// </summary>
    [WebServiceBinding(Name = "IntervalSoap", Namespace = "http://tempuri.org/")]
    public class Interval : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/GetData", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetData(string groupId, string password)
        {
            object[] results = this.Invoke("GetData", new object[] { groupId, password });
            return ((string)(results[0]));
        }
    }
}
