using System;

namespace Telvovio.Psr.Interface
{
    /// <summary>
    /// The UPVS service a class talks to. The names the service classes use are aliases of the names
    /// that select the endpoint address.
    /// </summary>
    public enum GPsrWsTypEnum
    {
        Unknown = 0,
        Podani,
        SERVICES,
        FO_SW_INSTANCES,
        FO_CEP,
        STS,
        G2G,
        EKS = Podani,
        Identity = SERVICES,
        PsrWsCli = FO_SW_INSTANCES,
        eCep = FO_CEP,
        V1 = STS,
    }

    /// <summary>Ties a service class to its UPVS service type.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class IPsrWsTypAttribute : Attribute
    {
        public IPsrWsTypAttribute(GPsrWsTypEnum psrWsTyp) { PsrWsTyp = psrWsTyp; }

        public GPsrWsTypEnum PsrWsTyp { get; private set; }
    }

    /// <summary>The kinds of form that GPsrEFormTransform renders.</summary>
    public enum CreateEfromEnumType
    {
        cet_HtmlToDisplay,
        cet_EditableEform,
        cet_NoEditableFormForDisplayPrint,
        cet_EditableAndPdf,
    }

    /// <summary>How the form's data maps to the native XML, as its metadata file says.</summary>
    public enum SkEFormMetadaConf_Mapping
    {
        sc_Undefined,
        sc_DictionaryXml,
    }
}
