/*
 * Plain XmlSerializer data holders for a signature record: a hash, its signed hash and a nested
 * RSA key made of a modulus and an exponent.
 */
using System.Xml.Serialization;

namespace Elberen.Licensing.Schemas
{
    public class RSAKeyData
    {
        /// <summary>
        /// Unqualified form makes XmlSerializer read and write these child elements with no
        /// namespace, even when the parent element has one.
        /// </summary>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string Modulus;

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string Exponent;
    }


    public class SignatureData
    {
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string HashValue;

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public string SignedHashValue;

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public RSAKeyData RSAKeyValue;
    }
}
