/*
 * Describes the UPVS identity and delegation service as a WCF contract. Each of its nine
 * operations takes its own request class and returns its own response class. All of these classes
 * derive from IdentityMessage and share IdentityId and Content. Every operation declares IamFault,
 * which a WCF client receives as FaultException<IamFault>.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Telvovio.Psr.Interface.UPVSRefIdentityService
{
    /// <summary>The identity and delegation service of UPVS.</summary>
    [ServiceContract(Namespace = "http://schemas.gov.sk/identity/service/1")]
    public interface IdentityServices
    {
        /// <summary>
        /// IGPsrIdentity wraps each of these operations one to one, using the same request and
        /// response types.
        /// </summary>
        [OperationContract, FaultContract(typeof(IamFault))]
        GetCurrentDelegationResponse GetCurrentDelegation(GetCurrentDelegationRequest request);

        [OperationContract, FaultContract(typeof(IamFault))]
        GetDelegationDetailResponse GetDelegationDetail(GetDelegationDetailRequest request);

        [OperationContract, FaultContract(typeof(IamFault))]
        GetDelegationsResponse GetDelegations(GetDelegationsRequest request);

        [OperationContract, FaultContract(typeof(IamFault))]
        GetEdeskHistoryResponse GetEdeskHistory(GetEdeskHistoryRequest request);

        [OperationContract, FaultContract(typeof(IamFault))]
        GetEdeskInfoResponse GetEdeskInfo(GetEdeskInfoRequest request);

        [OperationContract, FaultContract(typeof(IamFault))]
        GetEdeskInfo2Response GetEdeskInfo2(GetEdeskInfo2Request request);

        [OperationContract, FaultContract(typeof(IamFault))]
        GetIdentityResponse GetIdentity(GetIdentityRequest request);

        [OperationContract, FaultContract(typeof(IamFault))]
        GetRolesForIdentityResponse GetRolesForIdentity(GetRolesForIdentityRequest request);

        [OperationContract, FaultContract(typeof(IamFault))]
        IsIdentityInRoleResponse IsIdentityInRole(IsIdentityInRoleRequest request);
    }

    [DataContract]
    public class IamFault
    {
        /// <summary>
        /// Both members are arrays, so one fault can carry several codes and messages.
        /// </summary>
        [DataMember] public string[] faultCode { get; set; }
        [DataMember] public string[] faultMessage { get; set; }
    }

    /// <summary>The identity a request is about and, in a response, the service's answer as XML.</summary>
    [DataContract]
    public abstract class IdentityMessage
    {
        [DataMember] public string IdentityId { get; set; }
        [DataMember] public string Content { get; set; }
    }

    /// <summary>
    /// These classes add no members. They exist so that each operation has its own request and
    /// response type and contract name.
    /// </summary>
    [DataContract] public class GetCurrentDelegationRequest : IdentityMessage { }
    [DataContract] public class GetCurrentDelegationResponse : IdentityMessage { }
    [DataContract] public class GetDelegationDetailRequest : IdentityMessage { }
    [DataContract] public class GetDelegationDetailResponse : IdentityMessage { }
    [DataContract] public class GetDelegationsRequest : IdentityMessage { }
    [DataContract] public class GetDelegationsResponse : IdentityMessage { }
    [DataContract] public class GetEdeskHistoryRequest : IdentityMessage { }
    [DataContract] public class GetEdeskHistoryResponse : IdentityMessage { }
    [DataContract] public class GetEdeskInfoRequest : IdentityMessage { }
    [DataContract] public class GetEdeskInfoResponse : IdentityMessage { }
    [DataContract] public class GetEdeskInfo2Request : IdentityMessage { }
    [DataContract] public class GetEdeskInfo2Response : IdentityMessage { }
    [DataContract] public class GetIdentityRequest : IdentityMessage { }
    [DataContract] public class GetIdentityResponse : IdentityMessage { }
    [DataContract] public class GetRolesForIdentityRequest : IdentityMessage { }
    [DataContract] public class GetRolesForIdentityResponse : IdentityMessage { }
    [DataContract] public class IsIdentityInRoleRequest : IdentityMessage { }
    [DataContract] public class IsIdentityInRoleResponse : IdentityMessage { }
}
