//------------------------------------------------------------------------------
// Web reference to the SFA server's phone service, phoneservices/phoneinterval.asmx.
//------------------------------------------------------------------------------
namespace SfaServices.IntervalPhone
{
    using System.Data;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    /// <summary>
    /// SOAP client for the phone service. Url must be set before any call, and each call blocks its
    /// thread until the reply arrives or Timeout passes.
    /// </summary>
    [WebServiceBinding(Name = "IntervalOpSoap", Namespace = "http://tempuri.org/")]
    public class IntervalOp : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/getPath", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string getPath()
        {
            object[] results = this.Invoke("getPath", new object[0]);
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/systemState", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void systemState(DataSet ds)
        {
            this.Invoke("systemState", new object[] { ds });
        }

        [SoapDocumentMethod("http://tempuri.org/getLingMinDu", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataTable getLingMinDu()
        {
            object[] results = this.Invoke("getLingMinDu", new object[0]);
            return ((DataTable)(results[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/updateSystemType", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void updateSystemType(string state, int channel)
        {
            this.Invoke("updateSystemType", new object[] { state, channel });
        }

        /// <summary>
        /// Parameter names become the element names of the SOAP request, so renaming one changes
        /// what the server receives.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/addPhone", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string addPhone(int channel, string callerId, string line, string callTime, int state, string ringCount)
        {
            object[] results = this.Invoke("addPhone", new object[] { channel, callerId, line, callTime, state, ringCount });
            // Service1 stores this result as CallID, and a hang-up is only finalized when it is
            // non-empty.
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/updatePhoneType", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string updatePhoneType(int state, int recNumber, string recFile, string dtmf, string callId, int recTime, string line, int recSize)
        {
            object[] results = this.Invoke("updatePhoneType", new object[] { state, recNumber, recFile, dtmf, callId, recTime, line, recSize });
            // An empty string means success. Service1 logs any other text as the save error.
            return ((string)(results[0]));
        }
    }
}
