using Telvovio.General.ApplicationInterface;
using Telvovio.General.ApplicationServer;
using Telvovio.Psr.Interface;
using System;

namespace Telvovio.Psr.Server
{
    public class GPsrVyvojTest : GAppLogic, IGPsrVyvojTest
    {
        public void SpustitTest() 
        {
            SpustitEkrTest();
        }
        public void SpustitEkrTest()
        {
        }
    }

    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.gov.sk/form/UP/1.0")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://schemas.gov.sk/form/UP/1.0", IsNullable = false)]
    public class UP
    {

        private object žiadateľField;

        private object adresátField;

        private object vecField;

        private object popisField;

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public object Žiadateľ
        {
            get
            {
                return this.žiadateľField;
            }
            set
            {
                this.žiadateľField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public object Adresát
        {
            get
            {
                return this.adresátField;
            }
            set
            {
                this.adresátField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public object Vec
        {
            get
            {
                return this.vecField;
            }
            set
            {
                this.vecField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public object Popis
        {
            get
            {
                return this.popisField;
            }
            set
            {
                this.popisField = value;
            }
        }
    }
}
