/*
 * Maps one licensed component's name, class name and version to XML through XmlSerializer. Each
 * field is written as an unqualified child element, and a field left null is omitted.
 */
namespace Elberen.Licensing.Schemas {
    using System.Xml.Serialization;

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.melvefen.example/Schemas/LicenseSchema.xsd")]
    public class ComponentData {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Name;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Classname;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Version;
    }
}
