// Stand-in for the neighbouring administration module (Telvovio.Adm.Interface): the form register
// row of table vas.wflsfsk and the kinds of form files it refers to.
using System;
using Telvovio.General;

namespace Telvovio.Adm.Interface
{
    /// <summary>The files of a form definition, named by their column keys in the form register.</summary>
    public enum GEformTemplaFileteUPVSEnum
    {
        CLS_F_XSLT_DEFAULT,
        CLS_F_XSLT_RO,
        CLS_F_XML_EDOC,
        CLS_F_XSL_FO,
        CLS_F_XSLT_HTML,
        CLS_F_XML_NAT,
        CLS_F_XSD_NAT,
        CLS_F_XML_DCT,
        CLS_F_XML_MTD,
        CLS_F_HTML_FORM,
        CLS_F_XSLT_TXT_SGN,
        CLS_F_XSD_EDOC,
        CLS_F_XML_DEF,
        POSP,
    }

    public static class GEformTemplaFileteUPVSEnumNames
    {
        // Enum aliases would make Enum.GetName return either name of a value, so these names are properties.
        extension(GEformTemplaFileteUPVSEnum)
        {
            public static GEformTemplaFileteUPVSEnum etfuTyp_EditacnaSablonyEFormHTML => GEformTemplaFileteUPVSEnum.CLS_F_XSLT_DEFAULT;
            public static GEformTemplaFileteUPVSEnum etfuTyp_XmlSablonyEFormMultipleFormat_F => GEformTemplaFileteUPVSEnum.CLS_F_XSLT_RO;
            public static GEformTemplaFileteUPVSEnum etfuTyp_XmlSablonyEFormD_F => GEformTemplaFileteUPVSEnum.CLS_F_XML_EDOC;
            public static GEformTemplaFileteUPVSEnum etfuTyp_XslSablonyEFormFO => GEformTemplaFileteUPVSEnum.CLS_F_XSL_FO;
            public static GEformTemplaFileteUPVSEnum etfuTyp_XslSablonyEFormHTML => GEformTemplaFileteUPVSEnum.CLS_F_XSLT_HTML;
            public static GEformTemplaFileteUPVSEnum etfuTyp_AgendovyXml => GEformTemplaFileteUPVSEnum.CLS_F_XML_NAT;
            public static GEformTemplaFileteUPVSEnum etfuTyp_XmlDictionaryTemplate => GEformTemplaFileteUPVSEnum.CLS_F_XML_DCT;
            public static GEformTemplaFileteUPVSEnum etfuTyp_PopisVstupuVystupu => GEformTemplaFileteUPVSEnum.CLS_F_XML_MTD;
        }
    }

    /// <summary>Tags a form register column with the kind of file whose stored-file id it holds.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IGEformFileTypeAttribute : Attribute
    {
        public IGEformFileTypeAttribute(GEformTemplaFileteUPVSEnum eformTemplaFile) { EformTemplaFile = eformTemplaFile; }

        public GEformTemplaFileteUPVSEnum EformTemplaFile { get; private set; }
    }

    [GDbTable("vas.wflsfsk", "ixs_fsk")]
    public class GWflsfskDto : IGDto
    {
        public GString ixs_fsk { get; set; }
        public GString nazev { get; set; }
        public GString eform_id { get; set; }
        public GString eformversion { get; set; }
        public GInt16 typ_zarazeni { get; set; }
        [IGEformFileType(GEformTemplaFileteUPVSEnum.CLS_F_XSLT_DEFAULT)] public GString ixb_xslt_default { get; set; }
        [IGEformFileType(GEformTemplaFileteUPVSEnum.CLS_F_XSLT_RO)] public GString ixb_xslt_ro { get; set; }
        [IGEformFileType(GEformTemplaFileteUPVSEnum.CLS_F_XML_EDOC)] public GString ixb_xml_edoc { get; set; }
        [IGEformFileType(GEformTemplaFileteUPVSEnum.CLS_F_XSL_FO)] public GString ixb_xsl_fo { get; set; }
        [IGEformFileType(GEformTemplaFileteUPVSEnum.CLS_F_XSLT_HTML)] public GString ixb_xslt_html { get; set; }
        [IGEformFileType(GEformTemplaFileteUPVSEnum.CLS_F_XML_NAT)] public GString ixb_xml_nat { get; set; }
        [IGEformFileType(GEformTemplaFileteUPVSEnum.CLS_F_XSD_NAT)] public GString ixb_xsd_nat { get; set; }
        [IGEformFileType(GEformTemplaFileteUPVSEnum.CLS_F_XML_DCT)] public GString ixb_xml_dct { get; set; }
        [IGEformFileType(GEformTemplaFileteUPVSEnum.CLS_F_XML_MTD)] public GString ixb_xml_mtd { get; set; }
        [IGEformFileType(GEformTemplaFileteUPVSEnum.CLS_F_HTML_FORM)] public GString ixb_html_form { get; set; }
        [IGEformFileType(GEformTemplaFileteUPVSEnum.CLS_F_XSLT_TXT_SGN)] public GString ixb_xslt_txt_sgn { get; set; }
        [IGEformFileType(GEformTemplaFileteUPVSEnum.CLS_F_XSD_EDOC)] public GString ixb_xsd_edoc { get; set; }
        [IGEformFileType(GEformTemplaFileteUPVSEnum.CLS_F_XML_DEF)] public GString ixb_xml_def { get; set; }
        [IGEformFileType(GEformTemplaFileteUPVSEnum.POSP)] public GString ixb_posp { get; set; }
    }
}
