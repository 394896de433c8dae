/*
 * Forms the root LicenseFile element, which pairs the unqualified License record with a Signature
 * element. That Signature element is qualified by the XML digital-signature namespace rather than
 * the schema namespace.
 */
namespace Elberen.Licensing.Schemas {
    using System.Xml.Serialization;

    [System.Xml.Serialization.XmlRootAttribute("LicenseFile", Namespace="http://www.melvefen.example/Schemas/LicenseSchema.xsd", IsNullable=false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.melvefen.example/Schemas/LicenseSchema.xsd")]
    public class LicenseFileData {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public LicenseData License;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.w3.org/2000/09/xmldsig#")]
        public SignatureData Signature;
    }
}
